/*
 * Selects voice activation, push-to-talk or push-to-mute for the microphone.
 */
namespace Bralezo.Scripts.GameSettings {
    public enum MicrophoneMode
    {
        VoiceActivation,
        PushToTalk,
        PushToMute,
    }
}
