/*
 * Measures local microphone loudness by inserting a FrameProcessor into the Photon local voice
 * whose level meter is the same object as the Recorder's. Photon calls Process on each captured
 * frame. The processor takes the frame peak, applies a hysteresis gate with a speech hold, and
 * smooths the result with an attack/release envelope. It then publishes the value with a timestamp
 * through volatile and Interlocked fields. GetAnalysisValue reads that value, reattaching whenever
 * the Recorder's meter instance changes, and Value reports 0 once frames stop arriving.
 */
using Photon.Voice;
using Photon.Voice.AudioUtil;
using Photon.Voice.Unity;
using System;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using Math = System.Math;

namespace Bralezo.Scripts.Audio.VoiceChat
{
    internal sealed class MicrophoneVoiceAnalysis : IDisposable
    {
        [Serializable]
        public sealed class Settings
        {
            [Min(0f)]
            public float Gain = 4f;

            [Range(0f, 1f)]
            [Tooltip("Microphone level required to start a talking pose.")]
            public float OpenNoiseFloor = 0.012f;

            /// <summary>
            /// Hysteresis: an open gate stays open down to this lower floor, so a level hovering
            /// near the open floor does not toggle it.
            /// </summary>
            [Range(0f, 1f)]
            [Tooltip("Keep below Open Noise Floor to prevent flickering near silence.")]
            public float CloseNoiseFloor = 0.010f;

            [Min(0f)]
            public float AttackSeconds = 0.035f;

            [Min(0f)]
            public float ReleaseSeconds = 0.055f;

            [Min(0f)]
            [Tooltip("Bridges short gaps between syllables before closing the mouth.")]
            public float SpeechHoldSeconds = 0.050f;
        }

        internal sealed class FrameProcessor : IProcessor<float>, IProcessor<short>
        {
            /// <summary>
            /// Readings older than 0.12 s count as silence, so the mouth closes when frames stop
            /// arriving.
            /// </summary>
            private const double MaximumFrameAgeSeconds = 0.12d;

            private readonly Settings _settings;
            private readonly double _samplesPerSecond;
            /// <summary>
            /// Written by Publish and read through Value, which may run on different threads. The
            /// long timestamp goes through Interlocked because plain 64-bit reads are not atomic on
            /// every platform.
            /// </summary>
            private volatile float _value;
            private volatile bool _disposed;
            private long _lastFrameTimestamp;
            private float _envelope;
            private float _lastSpeechValue;
            private double _silenceSeconds;
            private bool _gateOpen;

            public FrameProcessor(int samplingRate, int channels)
                : this(samplingRate, channels, new Settings())
            {
            }

            public FrameProcessor(int samplingRate, int channels, Settings settings)
            {
                _settings = settings ?? new Settings();
                // Buffer lengths count samples of all channels, so time per sample uses rate ×
                // channels. For example, 48000 Hz stereo gives 96000, and a 1920-sample buffer
                // lasts 0.02 s. Max(1, …) avoids dividing by zero.
                _samplesPerSecond = (double)Math.Max(1, samplingRate) * Math.Max(1, channels);
            }

            public bool IsDisposed => _disposed;

            public float Value
            {
                get
                {
                    long timestamp = Interlocked.Read(ref _lastFrameTimestamp);
                    double age = (Stopwatch.GetTimestamp() - timestamp) / (double)Stopwatch.Frequency;

                    // A timestamp of 0 means no frame has been published yet.
                    return !_disposed && timestamp != 0L && age <= MaximumFrameAgeSeconds
                        ? _value
                        : 0f;
                }
            }

            public float[] Process(float[] buffer)
            {
                float peak = 0f;

                for (int i = 0; i < buffer.Length; i++)
                {
                    peak = Math.Max(peak, Math.Abs(buffer[i]));
                }

                Publish(peak, buffer.Length);
                return buffer;
            }

            public short[] Process(short[] buffer)
            {
                float peak = 0f;

                for (int i = 0; i < buffer.Length; i++)
                {
                    // Dividing by 32768 maps 16-bit samples to about -1..1; -32768 becomes exactly
                    // 1.
                    peak = Math.Max(peak, Math.Abs((float)buffer[i]) / 32768f);
                }

                Publish(peak, buffer.Length);
                return buffer;
            }

            private void Publish(float peak, int sampleCount)
            {
                if (_disposed || sampleCount == 0)
                {
                    return;
                }

                double frameSeconds = sampleCount / _samplesPerSecond;
                // With the defaults, a peak of 0.011 cannot open a closed gate (needs over 0.012)
                // but keeps an open one open (over 0.010). Min guards against a close floor set
                // above the open floor.
                float activeThreshold = _gateOpen
                    ? Math.Min(_settings.CloseNoiseFloor, _settings.OpenNoiseFloor)
                    : _settings.OpenNoiseFloor;

                float target;

                if (peak > activeThreshold)
                {
                    _gateOpen = true;
                    _silenceSeconds = 0d;
                    // Example: peak 0.1 × gain 4 = 0.4; any product over 1 is capped.
                    _lastSpeechValue = Math.Min(1f, peak * _settings.Gain);
                    target = _lastSpeechValue;
                }
                else
                {
                    // Quiet frames accumulate time. Until it reaches SpeechHoldSeconds the target
                    // stays at the last speech value. With 0.02 s frames and 0.05 s hold, the
                    // third quiet frame (0.06 s) closes the gate.
                    _silenceSeconds += frameSeconds;

                    if (_silenceSeconds >= _settings.SpeechHoldSeconds)
                    {
                        _gateOpen = false;
                    }

                    target = _gateOpen ? _lastSpeechValue : 0f;
                }

                double smoothingSeconds = target > _envelope
                    ? _settings.AttackSeconds
                    : _settings.ReleaseSeconds;

                // One-pole smoothing, where step = 1 − e^(−frame/time). With a 0.02 s frame and
                // 0.035 s attack, the step is about 0.435, so the envelope moves from 0 toward 0.4
                // reaches about 0.174. A time of zero jumps straight to the target.
                float step = smoothingSeconds <= 0d
                    ? 1f
                    : (float)(1d - Math.Exp(-frameSeconds / smoothingSeconds));

                _envelope += (target - _envelope) * step;

                // Snaps the decaying tail to zero instead of letting the exponential approach
                // linger just above silence.
                if (target == 0f && _envelope < 0.02f)
                {
                    _envelope = 0f;
                }

                _value = _envelope;
                // The timestamp is written after the value, so a fresh timestamp never comes
                // before its value.
                Interlocked.Exchange(ref _lastFrameTimestamp, Stopwatch.GetTimestamp());
            }

            public void Dispose()
            {
                // After this, Publish ignores frames and Value returns 0, even if Photon still
                // calls Process.
                _disposed = true;
                _value = 0f;
            }
        }

        private readonly Recorder _recorder;
        private readonly Settings _settings;
        private ILevelMeter _meter;
        private LocalVoiceFramed<float> _floatVoice;
        private LocalVoiceFramed<short> _shortVoice;
        private FrameProcessor _processor;
        private bool _disposed;

        public MicrophoneVoiceAnalysis(Recorder recorder, Settings settings)
        {
            _recorder = recorder;
            _settings = settings ?? new Settings();
        }

        public float GetAnalysisValue()
        {
            // While not recording, 0 is returned and the attachment is left as is.
            if (_disposed || _recorder == null || !_recorder.RecordingEnabled)
            {
                return 0f;
            }

            ILevelMeter meter = _recorder.LevelMeter;

            // Reattaches when the Recorder's LevelMeter is a different object or no live processor
            // exists. While no voice matches, _processor stays null, so every call scans again.
            if (!ReferenceEquals(meter, _meter) || _processor == null || _processor.IsDisposed)
            {
                Detach();
                Attach(meter);
            }

            return _processor?.Value ?? 0f;
        }

        private void Attach(ILevelMeter meter)
        {
            if (meter == null)
            {
                return;
            }

            // The voice whose audio level meter is the very object the Recorder exposes is taken
            // as the Recorder's voice.
            foreach (VoiceConnection connection in UnityEngine.Object.FindObjectsByType<VoiceConnection>())
            {
                if (connection.VoiceClient == null)
                {
                    continue;
                }

                foreach (LocalVoice voice in connection.VoiceClient.LocalVoices)
                {
                    if (!(voice is ILocalVoiceAudio audio) ||
                        !ReferenceEquals(audio.LevelMeter, meter))
                    {
                        continue;
                    }

                    // A matching voice framed as neither float nor short sets _meter but gets no
                    // processor, so the next call retries.
                    if (voice is LocalVoiceFramed<float> floatVoice)
                    {
                        _processor = new FrameProcessor(voice.Info.SamplingRate, voice.Info.Channels, _settings);
                        _floatVoice = floatVoice;
                        _floatVoice.AddPreProcessor(_processor);
                    }
                    else if (voice is LocalVoiceFramed<short> shortVoice)
                    {
                        _processor = new FrameProcessor(voice.Info.SamplingRate, voice.Info.Channels, _settings);
                        _shortVoice = shortVoice;
                        _shortVoice.AddPreProcessor(_processor);
                    }

                    _meter = meter;
                    return;
                }
            }
        }

        private void Detach()
        {
            // Removed from whichever voice holds it and then disposed, so any late frame publishes
            // nothing.
            _floatVoice?.RemoveProcessor(_processor);
            _shortVoice?.RemoveProcessor(_processor);
            _processor?.Dispose();

            _floatVoice = null;
            _shortVoice = null;
            _processor = null;
            _meter = null;
        }

        public void Dispose()
        {
            // Repeated Dispose calls do nothing.
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            Detach();
        }
    }
}
