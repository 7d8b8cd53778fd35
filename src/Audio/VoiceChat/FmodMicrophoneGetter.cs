/*
 * Lists FMOD recording drivers and turns each connected, non-loopback one into a MicrophoneInfo
 * whose Photon device ID is the FMOD driver index. GetDefaultMicrophone and GetMicrophoneOrDefault
 * each enumerate the drivers again, then pick one entry. They fall back first to the driver FMOD
 * flags as default and then to the first listed entry. A result whose name is null, which is what
 * FirstOrDefault yields when nothing matches, is treated as "no match".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FMOD;
using FMODUnity;
using Photon.Voice;
using Speaker = Photon.Voice.Unity.Speaker;

namespace Bralezo.Scripts.Audio.VoiceChat
{
    public static class FmodMicrophoneGetter
    {
        public static List<MicrophoneInfo> GetMicrophones()
        {
            var microphones = new List<MicrophoneInfo>();
            FMOD.System coreSystem = RuntimeManager.CoreSystem;

            // If the driver count cannot be read, callers get an empty list rather than an
            // exception.
            RESULT result = coreSystem.getRecordNumDrivers(out int numDrivers, out int numConnected);
            if (result != RESULT.OK)
            {
                return microphones;
            }

            // The loop index is stored as the device ID, and FmodMonoAudioInReader passes it
            // straight back to getRecordDriverInfo and recordStart.
            for (int i = 0; i < numDrivers; i++)
            {
                result = coreSystem.getRecordDriverInfo(
                    i,
                    out string name,
                    256,
                    out Guid guid,
                    out int sampleRate,
                    out SPEAKERMODE speakerMode,
                    out int numChannels,
                    out DRIVER_STATE state);

                // A driver is skipped if its info call fails, if it is not connected, or if its
                // name ends in "[loopback]" in any letter case, such as "Speakers [LOOPBACK]".
                if (result != RESULT.OK ||
                    (state & DRIVER_STATE.CONNECTED) == 0 ||
                    name.EndsWith("[loopback]", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                microphones.Add(new MicrophoneInfo()
                {
                    DisplayName = name,
                    IsDefault = (state & DRIVER_STATE.DEFAULT) != 0,
                    PhotonDevice = new DeviceInfo(i, name)
                });
            }

            return microphones;
        }

        internal static MicrophoneInfo GetDefaultMicrophone()
        {
            List<MicrophoneInfo> microphones = GetMicrophones();
            MicrophoneInfo microphone = microphones.FirstOrDefault(microphone => microphone.IsDefault);
            // With no driver flagged default this returns the first entry; with an empty list it
            // returns the default value.
            return microphone.PhotonDevice.Name != null ? microphone : microphones.FirstOrDefault();
        }

        public static MicrophoneInfo GetMicrophoneOrDefault(string microphoneId)
        {
            List<MicrophoneInfo> microphones = GetMicrophones();
            MicrophoneInfo selectedMicrophone =
                microphones.FirstOrDefault(microphone => microphone.DisplayName == microphoneId);
            if (selectedMicrophone.DisplayName != null)
            {
                return selectedMicrophone;
            }

            MicrophoneInfo defaultMicrophone = microphones.FirstOrDefault(microphone => microphone.IsDefault);
            // Uses the same fallback as GetDefaultMicrophone: the default-flagged driver first,
            // then the first entry.
            return defaultMicrophone.PhotonDevice.Name != null ? defaultMicrophone : microphones.FirstOrDefault();
        }
    }
}
