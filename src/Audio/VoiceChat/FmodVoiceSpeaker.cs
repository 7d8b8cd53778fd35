/*
 * Photon Voice speaker that plays received voice through an FMOD Studio event held by a
 * BaseSoundEvent. It keeps that event's volume, pitch and 3D attachment in step with the game.
 * CreateAudioOut builds the instance, hands it to the emitter, attaches it and applies parameters,
 * then wraps it in an AudioOutEvent; any setup failure yields a silent dummy output instead.
 * Update checks playback lag once per interval and restarts playback when it passes the threshold;
 * regaining application focus also restarts playback. Settings changes re-apply the per-player
 * voice volume, and AttachTo repositions the speaker and re-attaches the FMOD instance.
 */
using FMODUnity;
using Bralezo.Scripts.CharacterController;
using SettingsMenu = Bralezo.Scripts.Menus.SettingsMenu;
using Photon.Voice;
using Photon.Voice.FMOD;
using UnityEngine;
using Speaker = Photon.Voice.Unity.Speaker;

namespace Bralezo.Scripts.Audio.VoiceChat
{
    public class FmodVoiceSpeaker : Speaker
    {
        [SerializeField] private BaseSoundEvent _eventEmitter;
        [SerializeField, Tooltip("Maximum lag (in ms) before attempting recovery. If lag exceeds this, playback is restarted.")]
        private int _maxLagThreshold = 500; // If lag exceeds this, restart playback
        [SerializeField, Tooltip("Time (in seconds) to wait before checking for stalled playback again.")]
        private float _stallCheckInterval = 2f; // How often to check playback health

        /// <summary>
        /// Without an emitter this yields an empty instance, whose isValid check fails, so the
        /// parameter setters below do nothing.
        /// </summary>
        public FMOD.Studio.EventInstance EventInstance => _eventEmitter?.EventInstance ?? new FMOD.Studio.EventInstance();

        private PlayerActor _playerActor;
        private Transform _originalParent;
        private GameObject _attachToGameObject;
        private Rigidbody _attachToRigidbody;
        private Transform _attachToParent;
        private int _lastRecordedLag;
        private float _lastStallCheckTime;
        private bool _hasWarnedAboutLag;
        /// <summary>
        /// The requested pitch is kept here so that a value set before the instance exists is
        /// applied by SetNewEventInstanceParameters once CreateAudioOut runs.
        /// </summary>
        private float _gsPitch = 1f;

        public float Pitch
        {
            get => _gsPitch;
            set
            {
                _gsPitch = value;
                SetEventInstancePitch(value);
            }
        }

        protected override void Awake()
        {
            _playerActor = GetComponentInParent<PlayerActor>();
            
            // Captured before anything reparents the speaker; AttachSpeaker falls back to it when
            // no parent override is set.
            _originalParent = transform.parent;
            
            base.Awake();
            
            // The timer starts at Awake, so the first lag check happens one interval later.
            _lastStallCheckTime = Time.time;
            
            // The settings event is static, so the handler must be removed in OnDestroy; otherwise
            // the event keeps a reference to a destroyed speaker.
            SettingsMenu.GlobalGameSettings.GameSettingsChanged += GameSettings_Changed;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            
            SettingsMenu.GlobalGameSettings.GameSettingsChanged -= GameSettings_Changed;
        }
        
        private void GameSettings_Changed()
        {
            SetVoiceVolume();
        }

        private void SetNewEventInstanceParameters()
        {
            SetVoiceVolume();
            SetEventInstancePitch(Pitch);
        }

        private void SetVoiceVolume()
        {
            // Volume is per player, keyed by the network object's input authority, and is skipped
            // until the player and its network object exist.
            if (_playerActor == null || _playerActor.Object == null) return;
            Fusion.PlayerRef playerRef = _playerActor.Object.InputAuthority;
            var eventInstance = EventInstance;
            if (!eventInstance.isValid()) return;
            eventInstance.setParameterByName("Voice_Volume", SettingsMenu.GlobalGameSettings.GetVolumeMultiplier(playerRef), false);
        }
        
        private void SetEventInstancePitch(float value)
        {
            if (!EventInstance.isValid()) return;
            EventInstance.setParameterByName("Pitch", value, false);
        }

        private void OnEnable()
        {
            Application.focusChanged += OnApplicationFocusChanged;
        }

        private void OnDisable()
        {
            Application.focusChanged -= OnApplicationFocusChanged;
        }

        private void OnApplicationFocusChanged(bool hasFocus)
        {
            // Restarts only when focus returns and a voice is linked, and clears the lag warning
            // so the next check starts fresh.
            if (hasFocus && IsLinked)
            {
                Logger.Log(LogLevel.Info, "Application regained focus. Restarting voice playback.");
                RestartPlayback();
                _lastRecordedLag = 0;
                _hasWarnedAboutLag = false;
            }
        }

        private void Update()
        {
            // Unity calls this method by name, so the base speaker's per-frame work runs only
            // through this explicit call.
            base.Update();

            if (!IsLinked || !IsPlaying)
            {
                return;
            }

            CheckForAudioStall();
        }


        private void CheckForAudioStall()
        {
            // Throttles the check: with a 2 s interval, a check at t = 10.0 means the next one
            // runs at t ≥ 12.0.
            if (Time.time - _lastStallCheckTime < _stallCheckInterval)
            {
                return;
            }

            _lastStallCheckTime = Time.time;

            int currentLag = Lag;
            // For example, a lag of 650 ms against the 500 ms threshold triggers a restart on
            // every check, but the warning is logged only once until the lag recovers.
            bool hasExcessiveLag = currentLag > _maxLagThreshold;

            // Detect when lag exceeds threshold
            if (hasExcessiveLag)
            {
                if (!_hasWarnedAboutLag)
                {
                    Logger.Log(LogLevel.Warning, 
                        "Voice playback lag exceeded threshold ({0}ms > {1}ms). Restarting playback to recover.", 
                        currentLag, _maxLagThreshold);
                    _hasWarnedAboutLag = true;
                }

                RestartPlayback();
                _lastRecordedLag = 0;
            }
            // Reset warning flag if lag has recovered
            else if (currentLag > 0 && _hasWarnedAboutLag)
            {
                // A lag of exactly 0 does not count as recovery; only a positive lag at or under
                // the threshold clears the warning flag.
                Logger.Log(LogLevel.Info, "Voice playback lag recovered. Current lag: {0}ms", currentLag);
                _hasWarnedAboutLag = false;
            }

            _lastRecordedLag = currentLag;
        }

        protected override IAudioOut<float> CreateAudioOut()
        {
            if (_eventEmitter == null)
            {
                Logger.Log(LogLevel.Error, "No Base Sound Event is assigned.");
                // A dummy output lets the speaker keep linking to voices without sound when the
                // emitter is misconfigured.
                return new AudioOutDummy<float>();
            }

            if (_eventEmitter.EventReference.IsNull)
            {
                Logger.Log(LogLevel.Error, "The Base Sound Event has no FMOD event assigned.");
                return new AudioOutDummy<float>();
            }

            var instance = RuntimeManager.CreateInstance(_eventEmitter.EventReference);
            if (!instance.isValid())
            {
                Logger.Log(LogLevel.Error, "FMOD failed to create a valid voice event instance.");
                return new AudioOutDummy<float>();
            }

            // The emitter must adopt the instance first, because AttachSpeaker and the parameter
            // setters reach it through the EventInstance property.
            _eventEmitter.AdoptEventInstance(instance);

            AttachSpeaker();
            SetNewEventInstanceParameters();

            return new AudioOutEvent<float>(
                RuntimeManager.CoreSystem,
                instance,
                playDelayConfig,
                Logger,
                string.Empty,
                true);
        }
        
        public void ReattachToDefault()
        {
            // Passing nulls clears all overrides, so AttachSpeaker falls back to this object, the
            // nearest parent Rigidbody and the parent saved in Awake.
            AttachTo(null, null, null);
        }
        
        public void AttachTo(GameObject target, Rigidbody targetRigidbody, Transform newParent)
        {
            _attachToGameObject = target;
            _attachToRigidbody = targetRigidbody;
            _attachToParent = newParent;
            AttachSpeaker();
        }
        
        private void AttachSpeaker()
        {
            GameObject gameObjectToUse = _attachToGameObject != null ? _attachToGameObject : gameObject;
            Rigidbody rigidbodyToUse = _attachToRigidbody != null ? _attachToRigidbody : GetComponentInParent<Rigidbody>();
            Transform parentToUse = _attachToParent != null ? _attachToParent : _originalParent;

            // SetParent with false keeps local values, which are then zeroed so the speaker sits
            // at the new parent's origin.
            transform.SetParent(parentToUse, false);
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
            
            // The FMOD instance follows gameObjectToUse, which can differ from the transform
            // parent chosen above.
            FMODUnity.RuntimeManager.AttachInstanceToGameObject(EventInstance, gameObjectToUse, rigidbodyToUse);
        }
    }
}
