/*
 * Produces a 0..1 speech level for lip-sync from one of two sources. If an FmodVoiceSpeaker on the
 * object exposes a level meter, found by reflection through LevelMeter and CurrentPeakAmp or
 * CurrentAvgAmp, that reading is used with gain and the Photon multiplier. Otherwise metering is
 * enabled on the fader DSP of the BaseSoundEvent's current FMOD instance, and per-channel peak or
 * RMS is read from it. Both paths apply the noise floor, gain, clamping and SmoothTowards, whose
 * stored value persists between calls. Each call moves that value by deltaTime, so several calls
 * per frame make it fall faster.
 */
using System;
using System.Reflection;
using FMOD;
using FMOD.Studio;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Bralezo.Scripts.Audio.VoiceChat
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(BaseSoundEvent))]
    public sealed class FmodAnalysisValueExtractor : MonoBehaviour
    {
        [SerializeField, TooltipAttribute("Peak is more responsive and closely matches SALSA's built-in analyzer. RMS is smoother but much lower.")]
        private VoiceAnalysisMode _analysisMode;

        [SerializeField, Min(0f), Tooltip("Multiplier applied to the measured event level.")]
        private float _gain = 4f;

        [SerializeField, Min(0f), Tooltip("Scales received Photon voice levels before clamping. Lower this if remote voices animate more strongly than the local microphone. Does not change playback volume or local microphone analysis.")]
        private float _photonVoiceMultiplier = 1f;

        [SerializeField, Range(0f, 1f), Tooltip("Values at or below this level are treated as silence.")]
        private float _noiseFloor = 0.005f;

        [SerializeField, Min(0f), Tooltip("How quickly the value falls after speech stops. Zero disables smoothing.")]
        private float _releaseSpeed = 12f;

        [SerializeField]
        private bool _isDebug;

        private BaseSoundEvent _eventEmitter;
        private FmodVoiceSpeaker _voiceSpeaker;
        private EventInstance _meteredInstance;
        private DSP _meter;
        private PropertyInfo _levelMeterProperty;
        private PropertyInfo _currentPeakAmpProperty;
        private PropertyInfo _currentAvgAmpProperty;
        private float _analysisValue;

        private void Awake()
        {
            _eventEmitter = GetComponent<BaseSoundEvent>();
            // GetComponent yields null when no speaker is present, leaving only the event-metering
            // path.
            _voiceSpeaker = GetComponent<FmodVoiceSpeaker>();

            if (_voiceSpeaker != null)
            {
                Type type = _voiceSpeaker.GetType();
                // Looked up by name; if the property does not exist it stays null and the
                // reflected path always reports failure.
                _levelMeterProperty = type.GetProperty("LevelMeter");
            }
        }

        public float GetAnalysisValue()
        {
            if (TryGetRawVoiceLevel(out float rawLevel))
            {
                // Example with defaults: raw 0.1 gives 0.1 × 4 × 1 = 0.4; raw 0.3 gives 1.2, which
                // clamps to 1; raw 0.004 is under the 0.005 floor and becomes 0.
                float preparedLevel = rawLevel <= _noiseFloor
                    ? 0f
                    : rawLevel * _gain * _photonVoiceMultiplier;

                return SmoothTowards(Mathf.Clamp01(preparedLevel));
            }

            EventInstance eventInstance = _eventEmitter.EventInstance;

            if (!eventInstance.isValid())
            {
                return SmoothTowards(0f);
            }

            // The meter is reattached when no DSP handle is held or the emitter's instance differs
            // from the metered one. A failed attach leaves the old state, so the check fires again
            // on the next call.
            if (!_meter.hasHandle() || !_meteredInstance.Equals(eventInstance))
            {
                if (!TryAttachMeter(eventInstance))
                {
                    return SmoothTowards(0f);
                }
            }

            // Failed reads and zero-channel info count as silence.
            if (_meter.getMeteringInfo(out DSP_METERING_INFO info, IntPtr.Zero) != RESULT.OK ||
                info.numchannels <= 0)
            {
                return SmoothTowards(0f);
            }

            float totalSquared = 0f;
            float maximumPeak = 0f;

            for (int channel = 0; channel < info.numchannels; channel++)
            {
                // RMS mode takes the root of the mean of squared channel levels: 0.3 and 0.4 give
                // √((0.09 + 0.16) / 2) ≈ 0.354. Peak mode takes the largest channel peak, 0.4 if
                // those were the peaks.
                float rms = info.rmslevel[channel];
                totalSquared += rms * rms;
                maximumPeak = Mathf.Max(maximumPeak, info.peaklevel[channel]);
            }

            float rawValue = _analysisMode == VoiceAnalysisMode.Peak
                ? maximumPeak
                : Mathf.Sqrt(totalSquared / info.numchannels);

            // Unlike the reflected path, this path does not apply _photonVoiceMultiplier.
            rawValue = rawValue <= _noiseFloor ? 0f : rawValue * _gain;

            float analysisValue = SmoothTowards(Mathf.Clamp01(rawValue));

            if (_isDebug && analysisValue != 0)
            {
                Debug.Log($"[FmodAnalysisValueExtractor] Analysis value: {analysisValue}");
            }

            return analysisValue;
        }

        private bool TryGetRawVoiceLevel(out float value)
        {
            value = 0f;

            if (_voiceSpeaker == null ||
                _levelMeterProperty == null)
            {
                return false;
            }

            object levelMeter = _levelMeterProperty.GetValue(_voiceSpeaker);

            if (levelMeter == null)
            {
                return false;
            }

            // Cached after the first successful lookup; while a property is missing, ??= repeats
            // the lookup on every call.
            _currentPeakAmpProperty ??= levelMeter.GetType().GetProperty("CurrentPeakAmp");
            _currentAvgAmpProperty ??= levelMeter.GetType().GetProperty("CurrentAvgAmp");

            // RMS mode falls back to the peak property when CurrentAvgAmp does not exist.
            PropertyInfo property = _analysisMode == VoiceAnalysisMode.Peak
                ? _currentPeakAmpProperty
                : _currentAvgAmpProperty ?? _currentPeakAmpProperty;

            if (property == null)
            {
                return false;
            }

            object measuredValue = property.GetValue(levelMeter);

            // Non-float readings are rejected, and the caller then falls back to event metering.
            if (measuredValue is float measuredFloat)
            {
                value = measuredFloat;
                return true;
            }

            return false;
        }

        private bool TryAttachMeter(EventInstance eventInstance)
        {
            // Fails when the instance has no channel group or its fader DSP has no handle; nothing
            // is stored, so the caller returns silence.
            if (eventInstance.getChannelGroup(out ChannelGroup channelGroup) != RESULT.OK ||
                !channelGroup.hasHandle())
            {
                return false;
            }

            if (channelGroup.getDSP((int)CHANNELCONTROL_DSP_INDEX.FADER, out DSP dsp) != RESULT.OK ||
                !dsp.hasHandle())
            {
                return false;
            }

            // Enables input and output metering on the fader DSP, which getMeteringInfo then
            // reads.
            if (dsp.setMeteringEnabled(true, true) != RESULT.OK)
            {
                return false;
            }

            _meteredInstance = eventInstance;
            _meter = dsp;
            return true;
        }

        private float SmoothTowards(float target)
        {
            // Rises instantly and falls by _releaseSpeed per second. Example: 0.8 toward 0 at
            // speed 12 and 1/60 s frames drops 0.2 per frame and reaches 0 in four frames. A speed
            // of 0 jumps straight to the target.
            if (target >= _analysisValue || _releaseSpeed <= 0f)
            {
                _analysisValue = target;
            }
            else
            {
                _analysisValue = Mathf.MoveTowards(
                    _analysisValue,
                    target,
                    _releaseSpeed * Time.deltaTime);
            }

            return _analysisValue;
        }

        private void OnDisable()
        {
            // Resetting to default handles forces a fresh attach after re-enabling and starts the
            // level from silence.
            _meter = default;
            _meteredInstance = default;
            _analysisValue = 0f;
        }
    }
}
