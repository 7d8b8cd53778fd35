/*
 * Stages a god and its rift. SetUp hides both at zero scale. Appear reactivates them and tweens
 * scale, local position and local rotation back to the values captured first. Disappear waits five
 * seconds before shrinking and deactivating both. While the god is present and not disappearing, a
 * coroutine plays a random idle voice line after each random delay, waiting while another line
 * plays. Sounds and the animator's presence flag switch alongside the tweens. Original transforms
 * are captured once, on the first call that finds both objects assigned, so whatever pose they
 * have then becomes the appear target.
 */
using System.Collections;
using System.Collections.Generic;
using Bralezo.Scripts.Audio;
using GodspearP.GTween;
using Bralezo.Scripts.Utils;
using UnityEngine;

namespace Bralezo.Scripts
{
    public class GodController : MonoBehaviour
    {
        /// <summary>
        /// The animator parameter hash is computed once and shared by all instances.
        /// </summary>
        private static readonly int IsPresent = Animator.StringToHash("Is_Present");

        [SerializeField]
        private LeanTweenData _riftAppearTween;
        [SerializeField]
        private LeanTweenData _riftDisappearTween;
        [SerializeField]
        private LeanTweenData _godAppearTween;
        [SerializeField]
        private LeanTweenData _godDisappearTween;
        [Header("Idle Voice Lines")]
        [SerializeField]
        private List<VoiceLineGodConfig> _idleVoiceLines = new();
        /// <summary>
        /// PlayIdleVoiceLines orders the minimum and maximum itself, so the two delays may be
        /// entered in either order.
        /// </summary>
        [SerializeField, Min(0.1f)]
        private float _minimumIdleVoiceLineDelay = 20f;
        [SerializeField, Min(0.1f)]
        private float _maximumIdleVoiceLineDelay = 40f;

        private Vector3 _riftOriginalScale;
        private Vector3 _riftOriginalPosition;
        private Quaternion _riftOriginalRotation;
        private Vector3 _godOriginalScale;
        private Vector3 _godOriginalPosition;
        private Quaternion _godOriginalRotation;
        /// <summary>
        /// Stops later SetUp calls, made after the objects are shrunk, from capturing the hidden
        /// pose as the original.
        /// </summary>
        private bool _originalTransformsSaved;

        [SerializeField]
        private Gods _thisGod;
        [SerializeField]
        private Animator _godAnimator;
        [SerializeField]
        private GameObject _riftGameObject;
        [SerializeField]
        private GameObject _godGameObject;
        [SerializeField]
        private BaseSoundEvent _riftAppearSound;
        [SerializeField]
        private BaseSoundEvent _riftDisappearSound;
        [SerializeField]
        private BaseSoundEvent _godMoveSound;
        [SerializeField]
        private BaseSoundEvent _riftPresenceSound;
        [SerializeField]
        private GodVoiceLinePlayer _godVoiceLinePlayer;

        /// <summary>
        /// Id of the delayed call made by Disappear; Appear cancels it so a pending disappearance
        /// cannot hide a god that has just reappeared.
        /// </summary>
        private int _appearDisappearTween;
        private Coroutine _idleVoiceLineCoroutine;
        private bool _isPresent;
        private bool _isDisappearing;

        public Gods God => _thisGod;

        private void Awake()
        {
            SaveOriginalTransforms();
        }

        private void Start()
        {
            SetUp();
        }

        private void Update()
        {
        }

        private void OnDisable()
        {
            StopIdleVoiceLines();
        }

        /// <summary>
        /// Resets to hidden: the rift gets zero x and y with z kept at 1, and the god gets zero
        /// scale. Tweens on both objects are cancelled first so a running appear or shrink cannot
        /// overwrite these values.
        /// </summary>
        public void SetUp()
        {
            _isPresent = false;
            _isDisappearing = false;
            StopIdleVoiceLines();
            SaveOriginalTransforms();
            LeanTween.cancel(_riftGameObject);
            LeanTween.cancel(_godGameObject);
            _riftGameObject.transform.localScale = new Vector3(0f, 0f, 1f);
            _godGameObject.transform.localScale = Vector3.zero;
            _riftGameObject.SetActive(false);
            _godGameObject.SetActive(false);
            _godAnimator.SetBool(IsPresent, false);
        }

        /// <summary>
        /// Sets only target values, so tweens start from the current transform, normally the zeroed
        /// SetUp pose. The flags are set before StartIdleVoiceLines because the coroutine loop
        /// checks them as soon as it starts.
        /// </summary>
        public void Appear()
        {
            _isPresent = true;
            _isDisappearing = false;
            StartIdleVoiceLines();
            LeanTween.cancel(_riftGameObject);
            LeanTween.cancel(_godGameObject);
            LeanTween.cancel(_appearDisappearTween);
            _riftGameObject.SetActive(true);
            _godGameObject.SetActive(true);

            // Rift and god each use their own tween data; rotation is tweened through Euler angles
            // of the saved local rotation.
            LeanTween.scale(_riftGameObject, _riftOriginalScale, _riftAppearTween.Duration)
                .setData(_riftAppearTween);
            LeanTween.moveLocal(_riftGameObject, _riftOriginalPosition, _riftAppearTween.Duration)
                .setData(_riftAppearTween);
            LeanTween.rotateLocal(_riftGameObject, _riftOriginalRotation.eulerAngles, _riftAppearTween.Duration)
                .setData(_riftAppearTween);
            _riftAppearSound?.Play();
            _riftPresenceSound?.Play();

            LeanTween.scale(_godGameObject, _godOriginalScale, _godAppearTween.Duration)
                .setData(_godAppearTween);
            LeanTween.moveLocal(_godGameObject, _godOriginalPosition, _godAppearTween.Duration)
                .setData(_godAppearTween);
            LeanTween.rotateLocal(_godGameObject, _godOriginalRotation.eulerAngles, _godAppearTween.Duration)
                .setData(_godAppearTween);
            _godAnimator.SetBool(IsPresent, true);
            _godMoveSound?.Play();
        }

        private void SaveOriginalTransforms()
        {
            // Returns without marking anything saved if either object is unassigned, so a later
            // call can still capture them.
            if (_originalTransformsSaved || _riftGameObject == null || _godGameObject == null)
            {
                return;
            }

            Transform riftTransform = _riftGameObject.transform;
            _riftOriginalScale = riftTransform.localScale;
            _riftOriginalPosition = riftTransform.localPosition;
            _riftOriginalRotation = riftTransform.localRotation;

            Transform godTransform = _godGameObject.transform;
            _godOriginalScale = godTransform.localScale;
            _godOriginalPosition = godTransform.localPosition;
            _godOriginalRotation = godTransform.localRotation;

            _originalTransformsSaved = true;
        }

        /// <summary>
        /// Flags clear at once, so idle lines stop right away, but the visible exit starts only
        /// after a fixed five-second delay. Shrink targets match SetUp, with the rift keeping z at
        /// 1. Each object deactivates when its own scale tween completes.
        /// </summary>
        public void Disappear()
        {
            _isDisappearing = true;
            _isPresent = false;
            StopIdleVoiceLines();
            // Running appear tweens are cancelled so they cannot fight the delayed shrink; objects
            // hold their current pose until it starts.
            LeanTween.cancel(_godGameObject);
            LeanTween.cancel(_riftGameObject);
            LeanTween.cancel(_appearDisappearTween);
            _appearDisappearTween = LeanTween.delayedCall(5, () =>
            {
                _godAnimator.SetBool(IsPresent, false);
                _godMoveSound?.Play();
                LeanTween.scale(_godGameObject, Vector3.zero, _godDisappearTween.Duration)
                    .setData(_godDisappearTween)
                    .setOnComplete(() => _godGameObject.SetActive(false));
                LeanTween.scale(_riftGameObject, new Vector3(0, 0, 1), _riftDisappearTween.Duration)
                    .setData(_riftDisappearTween)
                    .setOnComplete(() => _riftGameObject.SetActive(false));
                _riftDisappearSound?.Play();
                _riftPresenceSound?.Stop();
            }).id;
        }

        /// <summary>
        /// Starts at a random index and walks the list with wraparound, playing the first entry
        /// that has a path for this god. For example, with 4 entries and start 2, it checks 2, 3,
        /// 0, 1. Nothing plays if no entry qualifies.
        /// </summary>
        private void PlayRandomVoiceLine(List<VoiceLineGodConfig> voiceLines)
        {
            if (voiceLines == null || voiceLines.Count == 0)
            {
                return;
            }

            int startIndex = Random.Range(0, voiceLines.Count);
            for (int i = 0; i < voiceLines.Count; i++)
            {
                VoiceLineGodConfig voiceLineConfig = voiceLines[(startIndex + i) % voiceLines.Count];
                if (voiceLineConfig == null || string.IsNullOrEmpty(voiceLineConfig.GetVoiceLinePath(_thisGod)))
                {
                    continue;
                }

                PlayVoiceLine(voiceLineConfig);
                return;
            }
        }

        private void StartIdleVoiceLines()
        {
            // Stopping first keeps at most one idle coroutine running.
            StopIdleVoiceLines();

            if (_idleVoiceLines == null || _idleVoiceLines.Count == 0)
            {
                return;
            }

            _idleVoiceLineCoroutine = StartCoroutine(PlayIdleVoiceLines());
        }

        private void StopIdleVoiceLines()
        {
            if (_idleVoiceLineCoroutine == null)
            {
                return;
            }

            StopCoroutine(_idleVoiceLineCoroutine);
            _idleVoiceLineCoroutine = null;
        }

        private IEnumerator PlayIdleVoiceLines()
        {
            while (_isPresent && !_isDisappearing)
            {
                // For example, minimum 40 and maximum 20 still give a delay between 20 and 40
                // seconds.
                float minDelay = Mathf.Min(_minimumIdleVoiceLineDelay, _maximumIdleVoiceLineDelay);
                float maxDelay = Mathf.Max(_minimumIdleVoiceLineDelay, _maximumIdleVoiceLineDelay);
                yield return new WaitForSeconds(Random.Range(minDelay, maxDelay));

                // Waits frame by frame while another line plays, so an idle line never cuts one
                // off.
                while (_isPresent && !_isDisappearing && _godVoiceLinePlayer != null && _godVoiceLinePlayer.IsVoiceLinePlaying)
                {
                    yield return null;
                }

                // Rechecked after waiting, because presence may have ended during the delay.
                if (!_isPresent || _isDisappearing)
                {
                    yield break;
                }

                PlayRandomVoiceLine(_idleVoiceLines);
            }
        }

        /// <summary>
        /// Unlike idle playback, this stops any line already playing before starting the new one. A
        /// null config, or one without a path for this god, is ignored. The line plays at the voice
        /// line player's own position.
        /// </summary>
        public void PlayVoiceLine(VoiceLineGodConfig voiceLineConfig)
        {
            if (voiceLineConfig == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(voiceLineConfig.GetVoiceLinePath(_thisGod)))
            {
                return;
            }

            if (_godVoiceLinePlayer.IsVoiceLinePlaying)
            {
                _godVoiceLinePlayer.StopVoiceLine();
            }

            _godVoiceLinePlayer.SetVoiceLine(voiceLineConfig);
            _godVoiceLinePlayer.PlayAtPosition(_thisGod, _godVoiceLinePlayer.transform.position);
        }
    }
}
