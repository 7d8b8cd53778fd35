/*
 * Supplies SALSA lip-sync with an external analysis value. While enabled it installs its own
 * delegate and turns off SALSA's scaling, and it restores the saved previous settings on disable.
 * Each query reads the local Recorder's microphone level when the network object has input
 * authority; otherwise it reads the FMOD extractor, scaled for networked remote voices. Every
 * result is clamped to _maximumSpeechValue. The public properties let code override the serialized
 * references.
 */
using UnityEngine;
using CrazyMinnow.SALSA;
using Fusion;
using Photon.Voice.Fusion;

namespace Bralezo.Scripts.Audio.VoiceChat
{
    [RequireComponent(typeof(Salsa))]
    [DisallowMultipleComponent]
    public class SalsaVoiceAnalysisValueGetter : MonoBehaviour
    {
        [SerializeField]
        private VoiceNetworkObject _voiceNetworkObject;

        [SerializeField]
        private FmodAnalysisValueExtractor _baseSoundEventExtractor;

        [SerializeField]
        private RecorderAnalysisValueExtractor _recorderExtractor;

        [SerializeField, Min(0f), Tooltip("Multiplier for received Photon voice only. Values below 1 reduce remote speech poses; local microphone and NPC audio are unaffected.")]
        private float _remoteVoiceMultiplier = 1f;

        [SerializeField, Range(0f, 1f), Tooltip("Keep below the special-expression triggers near 0.99 so loud speech cannot select Chanting.")]
        private float _maximumSpeechValue = 0.98f;

        [SerializeField]
        private bool _debugValue;

        private Salsa _salsa;
        private bool _originalUseExternalAnalysis;
        private bool _originalScaleExternalAnalysis;
        private Salsa.GetExternalAnalysis _originalAnalysis;

        private VoiceNetworkObject _codeSetVoiceNetworkObject;
        private FmodAnalysisValueExtractor _codeSetBaseSoundEventExtractor;
        private RecorderAnalysisValueExtractor _codeSetRecorderExtractor;
        /// <summary>
        /// A reference assigned from code takes precedence; assigning null falls back to the
        /// serialized field.
        /// </summary>
        public RecorderAnalysisValueExtractor RecorderExtractor { get => _codeSetRecorderExtractor ?? _recorderExtractor; set => _codeSetRecorderExtractor = value; }
        public FmodAnalysisValueExtractor FmodAnalysisValueExtractor { get => _codeSetBaseSoundEventExtractor ?? _baseSoundEventExtractor; set => _codeSetBaseSoundEventExtractor = value; }
        public VoiceNetworkObject VoiceNetworkObject { get => _codeSetVoiceNetworkObject ?? _voiceNetworkObject; set => _codeSetVoiceNetworkObject = value; }
        
        private void Awake()
        {
            _salsa = GetComponent<Salsa>();
        }

        private void OnEnable()
        {
            // Awake runs before OnEnable, so _salsa is already set when the previous settings are
            // saved.
            _originalUseExternalAnalysis = _salsa.useExternalAnalysis;
            _originalScaleExternalAnalysis = _salsa.scaleExternalAnalysis;
            _originalAnalysis = _salsa.getExternalAnalysis;

            _salsa.useExternalAnalysis = true;
            // SALSA receives the value as returned, with no further scaling.
            _salsa.scaleExternalAnalysis = false;
            _salsa.getExternalAnalysis = new Salsa.GetExternalAnalysis(GetAnalysisValue);
        }
        
        private void OnDisable()
        {
            // Restores only if SALSA still holds this component's delegate; a delegate installed
            // by something else since then is left in place. Delegates for the same method and
            // target compare equal.
            if (_salsa.getExternalAnalysis == (Salsa.GetExternalAnalysis)GetAnalysisValue)
            {
                _salsa.useExternalAnalysis = _originalUseExternalAnalysis;
                _salsa.scaleExternalAnalysis = _originalScaleExternalAnalysis;
                _salsa.getExternalAnalysis = _originalAnalysis;
            }
        }

        private float GetAnalysisValue()
        {
            float value;

            // A missing or unspawned network object takes the non-authority branch and uses FMOD
            // analysis.
            if (VoiceNetworkObject != null &&
                VoiceNetworkObject.Object != null &&
                VoiceNetworkObject.Object.HasInputAuthority)
            {
                value = RecorderExtractor != null
                    ? RecorderExtractor.GetAnalysisValue()
                    : 0f;
            }
            else
            {
                value = FmodAnalysisValueExtractor != null
                    ? FmodAnalysisValueExtractor.GetAnalysisValue()
                    : 0f;

                // The multiplier applies only to a spawned network object, so audio without one is
                // unscaled; negative values act as 0.
                if (VoiceNetworkObject != null && VoiceNetworkObject.Object != null)
                {
                    value *= Mathf.Max(0f, _remoteVoiceMultiplier);
                }
            }

            // Example: a value of 1.0 becomes 0.98 with the default maximum.
            value = Mathf.Clamp(value, 0f, _maximumSpeechValue);

            if (_debugValue)
            {
                Debug.Log($"Analysis Value for {gameObject.name}: {value}");
            }

            return value;
        }
    }
}
