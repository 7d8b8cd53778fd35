// Stand-in for Photon Voice's Unity components (plain: a recorder holds its settings and device but records
// nothing, a speaker is never linked to a remote voice, and a voice connection's client has no voices).
using System;
using UnityEngine;

namespace Photon.Voice.Unity
{
    public class VoiceComponent : MonoBehaviour
    {
        private ILogger _logger;

        public ILogger Logger => _logger ?? (_logger = new UnityLogger(GetType().Name));

        protected virtual void Awake()
        {
        }
    }

    public class Recorder : VoiceComponent
    {
        public enum InputSourceType
        {
            Microphone,
            AudioClip,
            Factory
        }

        [SerializeField] private bool transmitEnabled;
        [SerializeField] private bool recordingEnabled;
        [SerializeField] private InputSourceType sourceType;

        public bool TransmitEnabled
        {
            get => transmitEnabled;
            set => transmitEnabled = value;
        }

        public bool RecordingEnabled
        {
            get => recordingEnabled;
            set => recordingEnabled = value;
        }

        public InputSourceType SourceType
        {
            get => sourceType;
            set => sourceType = value;
        }

        public Func<IAudioDesc> InputFactory { get; set; }

        public DeviceInfo MicrophoneDevice { get; set; }

        // No local voice exists, so there is nothing to meter.
        public AudioUtil.ILevelMeter LevelMeter => null;

        public void RestartRecording()
        {
        }
    }

    public class Speaker : VoiceComponent
    {
        [SerializeField] protected AudioOutDelayControl.PlayDelayConfig playDelayConfig = new AudioOutDelayControl.PlayDelayConfig();

        public bool IsLinked => false;

        public bool IsPlaying => false;

        public int Lag => 0;

        protected override void Awake()
        {
            base.Awake();
        }

        protected virtual void OnDestroy()
        {
        }

        protected void Update()
        {
        }

        protected virtual IAudioOut<float> CreateAudioOut() => new AudioOutDummy<float>();

        public void RestartPlayback()
        {
        }
    }

    public class VoiceConnection : MonoBehaviour
    {
        public VoiceClient VoiceClient { get; } = new VoiceClient();
    }
}
