/*
 * Keys for local game settings covering display, audio, microphone, camera and colour-blind
 * options; values are implicit and sequential, so inserting a member renumbers every later one.
 */
namespace Bralezo.Scripts.GameSettings {
    public enum LocalGameSetting
    {
        ShowPlayerNames,
        MouseSensitivity,
        HeadBobEnabled,
        VSyncEnabled,
        MicrophoneId,
        DisplayResolution,
        GraphicsSettings,
        HideRoomCode,
        GamepadSensitivity,
        MicrophoneMode,
        MasterVolume,
        SfxVolume,
        AmbienceVolume,
        MusicVolume,
        MaxFrameRate,
        CameraInvertX,
        CameraInvertY,
        CameraFieldOfView,
        ColorBlindMode,
    }
}
