/*
 * Drives one character's chant FMOD event. Play and Stop raise and lower the global chanter count
 * and toggle the Is_Chanting parameter. UpdatePitch maps the vertical look angle to a discrete
 * Chant_Pitch step. When the global count goes from zero to positive, every subscribed instance
 * restarts its event, which keeps all chanters in step. Optional diagnostics log playback state
 * and fader levels four times a second. They switch on DSP metering and restore the previous flags
 * on stop, disable and destroy.
 */
using System;
using Bralezo.Scripts.Gameplay;
using FMODUnity;
using UnityEngine;
using Bralezo.Scripts.Audio;
using Photon.Voice.Unity;

namespace Bralezo.Scripts.CharacterController.Abilities.Chant
{
    public partial class CharacterChantAudioManager : ActorComponent
    {
        /// <summary>
        /// Number of discrete pitch steps, giving Chant_Pitch values 0 to 4.
        /// </summary>
        private const int ChantPitchAmount = 5;

        [SerializeField]
        private Recorder _voiceRecorder;
        
        /// <summary>
        /// x is the lowest and y the highest look pitch in degrees. Angles outside this range clamp
        /// to it.
        /// </summary>
        [SerializeField]
        private Vector2 _minMaxCheckAngle;

        private int _currentSourceIndex;
        private int _currentDataIndex;

        private float _chantVolume = 1.0f;

        [SerializeField]
        private BaseSoundEvent _chantingSoundEvent;

        // Keep disabled in normal play; enable only when investigating audio gaps.
        [SerializeField]
        [Tooltip("Log FMOD state and output levels while chanting. Enable only when investigating audio gaps.")]
        private bool _logChantAudioDiagnostics;

        private bool _diagnosticChantRequested;
        private float _nextDiagnosticTime;
        private FMOD.DSP _diagnosticDsp;
        private bool _previousInputMetering;
        private bool _previousOutputMetering;

        protected override void OnAwake()
        {
            // Unsubscribed in OnDestroy, so each instance handles the restart for its whole
            // lifetime.
            GameManager.ChantAudioManager.FirstPlayerStartedChanting += ChantingManager_FirstPlayerStartedChanting;
        }

        private void OnDestroy()
        {
            // Metering flags are put back before teardown so the shared fader DSP is not left
            // metering.
            RestoreDiagnosticMetering();

            // Guards against GameManager already being destroyed during scene or application
            // shutdown.
            if (GameManager.HasInstance)
            {
                GameManager.ChantAudioManager.FirstPlayerStartedChanting -= ChantingManager_FirstPlayerStartedChanting;
            }
        }

        internal void Play(int chantIndex)
        {
            _diagnosticChantRequested = true;
            // A zero time lets the first diagnostic log fire on the next LateUpdate.
            _nextDiagnosticTime = 0f;
            // Going from 0 to 1 raises FirstPlayerStartedChanting synchronously. The event then
            // restarts on every subscriber before the parameters below are set.
            GameManager.ChantAudioManager.AmountOfChanters++;
            _currentDataIndex = GetDataIndex(chantIndex);
            _chantingSoundEvent.SetParameter("Chant_Type", _currentDataIndex);
            _chantingSoundEvent.SetParameter("Is_Chanting", 1f);
        }

        internal void Stop()
        {
            _diagnosticChantRequested = false;

            if (_logChantAudioDiagnostics)
            {
                Debug.Log($"[ChantAudio] {name}: Stop requested at frame {Time.frameCount}.", this);
            }

            _chantingSoundEvent.SetParameter("Is_Chanting", 0f);
            // The global count clamps at 0, so an extra Stop cannot push it negative.
            GameManager.ChantAudioManager.AmountOfChanters--;
        }

        internal void UpdatePitch(Vector3 lookDirection, int chantIndex)
        {
            _currentDataIndex = GetDataIndex(chantIndex);
            _chantingSoundEvent.SetParameter("Chant_Type", _currentDataIndex);

            float pitchDegrees = GetPitchDegrees(lookDirection);
            _currentSourceIndex = GetClipIdexBasedOnDegrees(pitchDegrees);
            _chantingSoundEvent.SetParameter("Chant_Pitch", _currentSourceIndex);
        }

        /// <summary>
        /// Chant index 3 maps to 1. Every other index, including -1, maps to 0.
        /// </summary>
        private int GetDataIndex(int chantIndex)
        {
            int index = 0;
            switch (chantIndex)
            {
                case -1:
                    index = 0;
                    break;
                case 3:
                    index = 1;
                    break;
                default:
                    index = 0;
                    break;
            }

            return index;
        }

        private float GetPitchDegrees(Vector3 lookDirection)
        {
            // After normalising, y is the sine of the elevation angle. A zero vector stays zero
            // and gives 0 degrees.
            lookDirection.Normalize();
            // Example: a direction of (0, 1, 1) normalises to y ≈ 0.707, which is 45°, and is then
            // clamped to the check range.
            return Mathf.Clamp(Mathf.Asin(lookDirection.y) * Mathf.Rad2Deg, _minMaxCheckAngle.x, _minMaxCheckAngle.y);
        }

        private int GetClipIdexBasedOnDegrees(float pitchDegrees)
        {
            // Example: with a range of (-30, 60), a pitch of 15° gives InverseLerp 0.5, and 0.5 ×
            // 4 rounds to step 2.
            return Mathf.RoundToInt(Mathf.InverseLerp(_minMaxCheckAngle.x, _minMaxCheckAngle.y, pitchDegrees) * (ChantPitchAmount - 1));
        }
        
        private void ChantingManager_FirstPlayerStartedChanting()
        {
            if (_logChantAudioDiagnostics)
            {
                Debug.Log($"[ChantAudio] {name}: Global restart at frame {Time.frameCount}.", this);
            }

            // A running instance is stopped first, so Play starts it again from the beginning.
            if (_chantingSoundEvent.IsPlaying())
            {
                _chantingSoundEvent.Stop();
            }
            
            _chantingSoundEvent.Play();
        }

        private void LateUpdate()
        {
            // Turning diagnostics off or stopping the chant returns the metering flags at once.
            if (!_logChantAudioDiagnostics || !_diagnosticChantRequested)
            {
                RestoreDiagnosticMetering();
                return;
            }

            // Unscaled time keeps the log rate the same under time-scale changes or a pause.
            if (Time.unscaledTime < _nextDiagnosticTime)
            {
                return;
            }

            _nextDiagnosticTime = Time.unscaledTime + 0.25f;
            LogChantAudioState();
        }

        private void OnDisable()
        {
            RestoreDiagnosticMetering();
        }

        /// <summary>
        /// Logs the chant event's playback state and the levels on its fader. Metering is switched on
        /// for the fader DSP the first time, keeping its previous flags for the restore.
        /// </summary>
        private void LogChantAudioState()
        {
            FMOD.Studio.EventInstance eventInstance = _chantingSoundEvent.EventInstance;

            if (!eventInstance.isValid())
            {
                Debug.Log($"[ChantAudio] {name}: No valid event instance at frame {Time.frameCount}.", this);
                return;
            }

            eventInstance.getPlaybackState(out FMOD.Studio.PLAYBACK_STATE playbackState);

            // The DSP handle is kept between calls, so the original metering flags are saved only
            // once per handle.
            if (!_diagnosticDsp.hasHandle())
            {
                // The channel group may not exist yet right after the event starts. The attempt is
                // repeated at the next interval.
                if (eventInstance.getChannelGroup(out FMOD.ChannelGroup channelGroup) != FMOD.RESULT.OK ||
                    channelGroup.getDSP((int)FMOD.CHANNELCONTROL_DSP_INDEX.FADER, out FMOD.DSP dsp) != FMOD.RESULT.OK)
                {
                    Debug.Log($"[ChantAudio] {name}: {playbackState}, no channel group yet at frame {Time.frameCount}.", this);
                    return;
                }

                dsp.getMeteringEnabled(out _previousInputMetering, out _previousOutputMetering);
                dsp.setMeteringEnabled(true, true);
                _diagnosticDsp = dsp;
            }

            // A failed read means the instance behind the DSP is gone; the next call takes a new one.
            if (_diagnosticDsp.getMeteringInfo(out FMOD.DSP_METERING_INFO info, IntPtr.Zero) != FMOD.RESULT.OK)
            {
                RestoreDiagnosticMetering();
                return;
            }

            float peak = 0f;
            float rms = 0f;

            // Peak and RMS take the loudest channel. For example, stereo peaks of 0.2 and 0.6
            // report 0.6.
            for (int channel = 0; channel < info.numchannels; channel++)
            {
                peak = Mathf.Max(peak, info.peaklevel[channel]);
                rms = Mathf.Max(rms, info.rmslevel[channel]);
            }

            bool transmitting = _voiceRecorder != null && _voiceRecorder.TransmitEnabled;
            Debug.Log($"[ChantAudio] {name}: {playbackState}, channels {info.numchannels}, peak {peak:0.000}, rms {rms:0.000}, " +
                      $"chanters {GameManager.ChantAudioManager.AmountOfChanters}, voice transmitting {transmitting} at frame {Time.frameCount}.", this);
        }

        private void RestoreDiagnosticMetering()
        {
            if (!_diagnosticDsp.hasHandle())
            {
                return;
            }

            // Clearing the handle makes further restore calls return early and lets the next log
            // fetch the DSP afresh.
            _diagnosticDsp.setMeteringEnabled(_previousInputMetering, _previousOutputMetering);
            _diagnosticDsp.clearHandle();
        }
    }
}
