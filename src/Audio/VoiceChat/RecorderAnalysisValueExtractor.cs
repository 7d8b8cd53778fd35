/*
 * Exposes the microphone level of the Recorder on the same object. A MicrophoneVoiceAnalysis is
 * created with the inspector settings on first query and disposed on disable, so the first query
 * after re-enabling builds a new one.
 */
using Photon.Voice.Unity;
using UnityEngine;

namespace Bralezo.Scripts.Audio.VoiceChat
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Recorder))]
    public sealed class RecorderAnalysisValueExtractor : MonoBehaviour
    {
        [SerializeField]
        private MicrophoneVoiceAnalysis.Settings _analysis = new MicrophoneVoiceAnalysis.Settings();

        private Recorder _recorder;
        private MicrophoneVoiceAnalysis _microphoneAnalysis;

        private void Awake()
        {
            _recorder = GetComponent<Recorder>();
        }

        public float GetAnalysisValue()
        {
            // Returning early also keeps a disabled component from creating the analysis.
            if (!isActiveAndEnabled)
            {
                return 0f;
            }

            _microphoneAnalysis ??= new MicrophoneVoiceAnalysis(_recorder, _analysis);
            return _microphoneAnalysis.GetAnalysisValue();
        }

        private void OnDisable()
        {
            _microphoneAnalysis?.Dispose();
            _microphoneAnalysis = null;
        }
    }
}
