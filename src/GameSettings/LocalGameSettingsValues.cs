/*
 * An asset holding the default value of each local player setting, each wrapped in a
 * ValueReference. LoadValueTable fills a caller's dictionary that maps each LocalGameSetting key
 * to its field. All 19 fields are listed there, so every setting can be looked up by its enum key
 * as well as by field name.
 */
using System.Collections.Generic;
using Bralezo.Scripts.Utils.ValueReferences;
using UnityEngine;

namespace Bralezo.Scripts.GameSettings
{
    [CreateAssetMenu(menuName = "Bralezo/Configuration/LocalGameSettings")]
    public class LocalGameSettingsValues : ScriptableObject
    {
        public ValueReference<bool> ShowPlayerNames = new(true);
        public ValueReference<float> MouseSensitivity = new(1f);
        public ValueReference<float> GamepadSensitivity = new(1f);
        public ValueReference<bool> HideRoomCode = new(true);
        public ValueReference<string> MicrophoneId = new();
        /// <summary>
        /// global:: makes the name refer to the enum type rather than the field of the same name
        /// declared here.
        /// </summary>
        public ValueReference<MicrophoneMode> MicrophoneMode = new(global::Bralezo.Scripts.GameSettings.MicrophoneMode.VoiceActivation);
        /// <summary>
        /// LocalPlayerAudioSettings clamps volumes to 0–1, so 0.5 starts each bus at half of full
        /// gain.
        /// </summary>
        public ValueReference<float> MasterVolume = new(0.5f);
        public ValueReference<float> SfxVolume = new(0.5f);
        public ValueReference<float> AmbienceVolume = new(0.5f);
        public ValueReference<float> MusicVolume = new(0.5f);
        public ValueReference<float> CameraFieldOfView = new(90);
        public ValueReference<bool> CameraInvertY = new(false);
        public ValueReference<bool> CameraInvertX = new(false);
        public ValueReference<bool> HeadBobEnabled = new(true);
        public ValueReference<bool> VSyncEnabled = new(false);
        public ValueReference<float> MaxFrameRate = new(240);
        public ValueReference<string> DisplayResolution = new();
        public ValueReference<GraphicsSettings> GraphicsSettings = new();
        public ValueReference<bool> ColorBlindMode = new();

        public void LoadValueTable(Dictionary<LocalGameSetting, ValueReference> table)
        {
            // Clearing first lets the same dictionary be refilled. Without it, the Add calls would
            // throw on keys that are already present.
            table.Clear();
            // Add throws on a duplicate key, so each setting can appear only once in this list. A
            // setting left off the list is missing from the table, though its field still exists.
            table.Add(LocalGameSetting.ShowPlayerNames, ShowPlayerNames);
            table.Add(LocalGameSetting.MouseSensitivity, MouseSensitivity);
            table.Add(LocalGameSetting.GamepadSensitivity, GamepadSensitivity);
            table.Add(LocalGameSetting.HeadBobEnabled, HeadBobEnabled);
            table.Add(LocalGameSetting.VSyncEnabled, VSyncEnabled);
            table.Add(LocalGameSetting.MicrophoneId, MicrophoneId);
            table.Add(LocalGameSetting.DisplayResolution, DisplayResolution);
            table.Add(LocalGameSetting.GraphicsSettings, GraphicsSettings);
            table.Add(LocalGameSetting.HideRoomCode, HideRoomCode);
            table.Add(LocalGameSetting.MicrophoneMode, MicrophoneMode);
            table.Add(LocalGameSetting.MasterVolume, MasterVolume);
            table.Add(LocalGameSetting.SfxVolume, SfxVolume);
            table.Add(LocalGameSetting.AmbienceVolume, AmbienceVolume);
            table.Add(LocalGameSetting.MusicVolume, MusicVolume);
            table.Add(LocalGameSetting.MaxFrameRate, MaxFrameRate);
            table.Add(LocalGameSetting.CameraFieldOfView, CameraFieldOfView);
            table.Add(LocalGameSetting.CameraInvertX, CameraInvertX);
            table.Add(LocalGameSetting.CameraInvertY, CameraInvertY);
            table.Add(LocalGameSetting.ColorBlindMode, ColorBlindMode);
        }
    }
}
