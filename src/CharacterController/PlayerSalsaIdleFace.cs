/*
 * Plays an idle emote on the referenced Emoter once the referenced Salsa lip-sync component has
 * been silent for a set delay, and stops the emote when talking starts. Update finds the first
 * bone-controlled component of the idle emote and records that bone's local pose each frame.
 * LateUpdate writes that pose back, then checks the talking state. Talking is detected two ways:
 * the static StartedSalsaing event, filtered to this instance, and polling IsSALSAing. Each resets
 * the last-talking time and switches the emote off. A flag makes EnableSmile and DisableSmile
 * no-ops when repeated, and the bone component stays persistent only while the emote is on.
 */
using CrazyMinnow.SALSA;
using UnityEngine;

namespace Bralezo.Scripts.CharacterController
{
    /// <summary>
    /// Plays a SALSA idle emote while the object's Salsa component is silent.
    /// </summary>
    [DefaultExecutionOrder(40)]
    public class PlayerSalsaIdleFace : MonoBehaviour
    {
        [Header("Emote")]
        [SerializeField]
        private string _idleSmileEmoteName = "Idle";

        /// <summary>
        /// Seconds of silence needed before the emote starts; with 0.15, talking last seen at 10.00
        /// enables it on the first LateUpdate where Time.time is at least 10.15.
        /// </summary>
        [SerializeField]
        [Min(0f)]
        private float _silentDelay = 0.15f;

        [Header("References")]
        [SerializeField]
        private Salsa _salsa;

        [SerializeField]
        private Emoter _emoter;

        /// <summary>
        /// Time talking was last seen, compared with _silentDelay in LateUpdate.
        /// </summary>
        private float _lastTalkingTime;
        private bool _smileActive;
        /// <summary>
        /// Bone component of the idle emote that is forced persistent while the emote plays; its
        /// previous persistence is saved next to it so DisableSmile can restore it.
        /// </summary>
        private ExpressionComponent _idleJaw;
        private bool _originalIdleJawPersistence;
        private Transform _jawTransform;
        /// <summary>
        /// Jaw pose recorded in Update; _hasJawPose says whether it belongs to the current frame.
        /// </summary>
        private TformBase _jawPose;
        private bool _hasJawPose;

        private void OnEnable()
        {
            // Starting the clock now makes the emote wait the full delay after enabling instead of
            // appearing at once.
            _lastTalkingTime = Time.time;
            _hasJawPose = false;
            // The event is static and fires for every Salsa instance, so the handler filters by
            // instance; OnDisable unsubscribes.
            Salsa.StartedSalsaing += OnStartedSalsaing;
        }

        private void Update()
        {
            // Capture just before SALSA's LateUpdate reads the jaw transform
            // (script execution order 40 vs SALSA's LipSyncUpdateExeOrder).
            _hasJawPose = false;
            if (_salsa == null || _emoter == null || !_salsa.isActiveAndEnabled)
            {
                return;
            }

            // The lookup repeats each frame until a bone is found, then the cached transform is
            // reused.
            if (_jawTransform == null)
            {
                EmoteExpression idleEmote = _emoter.FindEmote(_idleSmileEmoteName);
                if (idleEmote != null)
                {
                    for (int i = 0; i < idleEmote.expData.components.Count; i++)
                    {
                        if (idleEmote.expData.components[i].controlType ==
                            ExpressionComponent.ControlType.Bone)
                        {
                            // components and controllerVars are read with the same index, so they
                            // are treated as parallel lists.
                            _jawTransform = idleEmote.expData.controllerVars[i].bone;
                            break;
                        }
                    }
                }
            }

            if (_jawTransform == null)
            {
                return;
            }

            _jawPose = new TformBase(
                _jawTransform.localPosition,
                _jawTransform.localRotation,
                _jawTransform.localScale);
            _hasJawPose = true;
        }

        private void OnStartedSalsaing(object sender, Salsa.SalsaNotificationArgs args)
        {
            if (args.salsaInstance != _salsa)
            {
                return;
            }

            // Switches the emote off as soon as talking starts, without waiting for the next
            // LateUpdate poll.
            _lastTalkingTime = Time.time;
            DisableSmile();
        }

        private void LateUpdate()
        {
            // Remove any stale SALSA bone offset from last frame before SALSA
            // samples this frame's idle jaw position. Otherwise idle jaw
            // updates but the face from the last talking frame stays visible.
            if (_hasJawPose &&
                _jawTransform != null &&
                _salsa != null &&
                _salsa.isActiveAndEnabled)
            {
                _jawTransform.localPosition = _jawPose.pos;
                _jawTransform.localRotation = _jawPose.rot;
                _jawTransform.localScale = _jawPose.scale;
            }

            if (_salsa == null || _emoter == null)
            {
                return;
            }

            // While talking, the last-talking time keeps moving forward, so silence is measured
            // from the last talking frame.
            if (_salsa.IsSALSAing)
            {
                _lastTalkingTime = Time.time;
                DisableSmile();
                return;
            }

            if (Time.time - _lastTalkingTime >= _silentDelay)
            {
                EnableSmile();
            }
        }

        private void EnableSmile()
        {
            // Guard so the emote is not retriggered every frame during silence.
            if (_smileActive)
            {
                return;
            }

            EmoteExpression idleEmote = _emoter.FindEmote(_idleSmileEmoteName);
            if (idleEmote == null)
            {
                return;
            }

            // Only the first bone component is made persistent; if there is none, the emote still
            // plays and _idleJaw stays null.
            foreach (ExpressionComponent component in idleEmote.expData.components)
            {
                if (component.controlType == ExpressionComponent.ControlType.Bone)
                {
                    _idleJaw = component;
                    _originalIdleJawPersistence = component.isPersistent;
                    component.isPersistent = true;
                    break;
                }
            }

            // The true argument switches the emote on; DisableSmile makes the same call with
            // false.
            _emoter.ManualEmote(
                _idleSmileEmoteName,
                ExpressionComponent.ExpressionHandler.RoundTrip,
                0f,
                true,
                1f);
            _smileActive = true;
        }

        private void DisableSmile()
        {
            if (!_smileActive)
            {
                return;
            }

            // Persistence is cleared before the off call and restored only afterwards, so the off
            // call sees the bone component as non-persistent.
            if (_idleJaw != null)
            {
                _idleJaw.isPersistent = false;
            }

            // _emoter may be null here because OnDisable calls this without checking references.
            if (_emoter != null)
            {
                _emoter.ManualEmote(
                    _idleSmileEmoteName,
                    ExpressionComponent.ExpressionHandler.RoundTrip,
                    0f,
                    false,
                    1f);
            }

            if (_idleJaw != null)
            {
                _idleJaw.isPersistent = _originalIdleJawPersistence;
                _idleJaw = null;
            }

            _smileActive = false;
        }

        private void OnDisable()
        {
            _hasJawPose = false;
            Salsa.StartedSalsaing -= OnStartedSalsaing;
            // Turns the emote off when the component is disabled, so it is not left running.
            DisableSmile();
        }
    }
}
