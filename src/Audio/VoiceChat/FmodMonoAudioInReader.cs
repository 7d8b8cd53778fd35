/*
 * Opens one FMOD recording driver into a looping PCM16 capture sound and presents it to Photon
 * Voice as a one-channel short-sample reader. The constructor reads the driver's native rate and
 * channel count and sizes a two-second ring buffer with that many interleaved channels. It then
 * creates the sound and starts recording in loop mode. Each failure along the way sets Error and
 * logs it instead of throwing. While Error is set, SamplingRate and Channels report 0. Dispose
 * stops recording and releases the sound only when a sound was created.
 */
using System;
using FMOD;
using FMODUnity;
using Photon.Voice;

namespace Bralezo.Scripts.Audio.VoiceChat
{
    internal sealed class FmodMonoAudioInReader : IAudioReader<short>
    {
        /// <summary>
        /// Length of the capture ring in milliseconds; at 48000 Hz this is 96000 frames per
        /// channel.
        /// </summary>
        private const int BufferLengthMs = 2000;

        private readonly FMOD.System _coreSystem;
        private readonly ILogger _logger;
        private readonly int _device;
        private readonly int _samplingRate;
        private readonly SOUND_FORMAT _soundFormat = SOUND_FORMAT.PCM16;

        private int _channels;
        private int _bufferLengthSamples;
        private Sound _sound;
        private short[] _interleavedBuffer;
        private uint _previousMicPosition;
        private long _micLoopCount;
        private long _readAbsolutePosition;

        public int SamplingRate => Error == null ? _samplingRate : 0;
        /// <summary>
        /// Reports one channel whenever setup succeeded, whatever channel count the driver has; the
        /// init log names channel 1 as the one selected.
        /// </summary>
        public int Channels => Error == null ? 1 : 0;
        public string Error { get; private set; }

        public FmodMonoAudioInReader(FMOD.System coreSystem, int device, ILogger logger)
        {
            _coreSystem = coreSystem;
            _device = device;
            _logger = logger;

            try
            {
                // The name is discarded, so a one-character name buffer is enough.
                RESULT result = _coreSystem.getRecordDriverInfo(
                    device,
                    out _,
                    1,
                    out Guid _,
                    out _samplingRate,
                    out SPEAKERMODE _,
                    out _channels,
                    out DRIVER_STATE _);

                if (result != RESULT.OK)
                {
                    Error = "failed to getRecordDriverInfo: " + result;
                    LogError();
                    return;
                }

                if (_channels <= 0)
                {
                    Error = "FMOD recording driver reported no input channels.";
                    LogError();
                    return;
                }

                if (_samplingRate <= 0)
                {
                    Error = "FMOD recording driver reported an invalid sample rate.";
                    LogError();
                    return;
                }

                var exinfo = default(CREATESOUNDEXINFO);
                exinfo.cbsize = System.Runtime.InteropServices.Marshal.SizeOf(exinfo);
                exinfo.numchannels = _channels;
                exinfo.format = _soundFormat;
                exinfo.defaultfrequency = _samplingRate;
                // Frames per channel: 48000 Hz * 2000 / 1000 = 96000. The multiplication runs
                // first, so integer division does not truncate the rate.
                _bufferLengthSamples = _samplingRate * BufferLengthMs / 1000;
                // The size is in bytes: 96000 frames * 2 channels * 2 bytes per PCM16 sample =
                // 384000.
                exinfo.length = (uint)(_bufferLengthSamples * _channels * sizeof(short));

                // OPENUSER makes an empty buffer in the format described by exinfo, and
                // LOOP_NORMAL lets the record position wrap within it.
                result = _coreSystem.createSound(
                    "Photon Mono AudioIn",
                    MODE.LOOP_NORMAL | MODE.OPENUSER,
                    ref exinfo,
                    out _sound);

                if (result != RESULT.OK)
                {
                    Error = "failed to createSound: " + result;
                    LogError();
                    return;
                }

                // With loop set to true, capture wraps to the buffer start when it fills, instead
                // of stopping.
                result = _coreSystem.recordStart(_device, _sound, true);
                if (result != RESULT.OK)
                {
                    Error = "failed to startrecord: " + result;
                    LogError();
                    return;
                }

                _logger.Log(
                    LogLevel.Info,
                    "[PV] [FMOD] Mono mic initialized, device = {0}, frequency = {1}, driver channels = {2}, selected channel = 1.",
                    _device,
                    _samplingRate,
                    _channels);
            }
            catch (Exception e)
            {
                // Any exception becomes the Error text, so construction never throws to the
                // recorder's factory.
                Error = e.ToString();
                LogError();
            }
        }

        public void Dispose()
        {
            // A zero handle means createSound never succeeded or Dispose already ran; resetting
            // _sound below makes a second Dispose a no-op.
            if (_sound.handle == IntPtr.Zero)
            {
                return;
            }

            _coreSystem.recordStop(_device);
            _sound.release();
            _sound = default;
        }

        private void LogError()
        {
            _logger.Log(LogLevel.Error, "[PV] [FMOD] Mono AudioIn: " + Error);
        }
    }
}
