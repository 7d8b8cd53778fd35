/*
 * Pairs a Photon Voice microphone device with a display name and a default flag.
 */
using Photon.Voice;
using UnityEngine;

namespace Bralezo.Scripts.Audio.VoiceChat {
    public struct MicrophoneInfo
    {
        public string DisplayName;
        public DeviceInfo PhotonDevice;
        public bool IsDefault;
    }
}
