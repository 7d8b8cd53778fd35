/*
 * Holds the selected microphone and the per-player volume multipliers in a singleton and exposes
 * them through static accessors. On awake it restores the microphone from the stored runtime
 * setting through FmodMicrophoneGetter and subscribes to the game-left event, which clears the
 * per-player volume list. Setting the microphone also writes its display name back to the runtime
 * settings. Every setter here raises GameSettingsChanged so listeners can re-read the values. All
 * static members go through Instance, so they need the singleton to exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Fusion;
using Bralezo.Scripts.Audio.VoiceChat;
using Bralezo.Scripts.GameSettings;
using GodspearP.BasicUtilities;
using GodspearP.BasicUtilities.Collections;
using GodspearP.BasicUtilities.Logging;
using GodspearP.Logging.Logs;

using Log = GodspearP.BasicUtilities.Log<Bralezo.Scripts.Menus.SettingsMenu.GlobalGameSettings>;

namespace Bralezo.Scripts.Menus.SettingsMenu
{
    /// <summary>
    ///     class used to communicate to the rest of the things what the player selected as their
    ///     microphone, volume multiplier etc.
    /// </summary>
    public class GlobalGameSettings : Singleton<GlobalGameSettings>
    {
        /// <summary>
        /// Returned by GetVolumeMultiplier for any player without an entry in the list.
        /// </summary>
        private const float PLAYER_VOLUME_MULTIPLIER_DEFAULT = 0.75f;

        public static event Action GameSettingsChanged;

        public static MicrophoneInfo SelectedMicrophone
        {
            get { return Instance._selectedMicrophone; }
            set
            {
                Instance._selectedMicrophone = value;

                // Only the display name is persisted; SetDefaultSettings reads this same setting
                // back on awake.
                LocalGameSettings.RuntimeSettings.MicrophoneId.Set(value.DisplayName);

                GameSettingsChanged?.Invoke();
            }
        }
        private MicrophoneInfo _selectedMicrophone;

        /// <summary>
        ///     allows retrieving the volume multiplier settings from the local game settings.
        /// </summary>
        public static List<PlayerVolumeSettings> PlayerVolumeSettings
        {
            get { return Instance._playerVolumeSettings; }
            set
            {
                // Replaces the whole list, so entries added later by SetVolumeMultiplier go into
                // the new list.
                Instance._playerVolumeSettings = value;

                GameSettingsChanged?.Invoke();
            }
        }

        private List<PlayerVolumeSettings> _playerVolumeSettings = new();

        /// <summary>
        ///     gets this player volume multiplier, default is 0.75f
        /// </summary>
        public static float GetVolumeMultiplier(PlayerRef playerRef)
        {
            // A player with no entry gets the default, so a player whose volume was never adjusted
            // returns 0.75.
            PlayerVolumeSettings? existingEntry = PlayerVolumeSettings
                .FirstOrDefault(x=> x.PlayerRef == playerRef);

            if(existingEntry != null)
            {
                return existingEntry.VolumeMultiplier;
            }

            return PLAYER_VOLUME_MULTIPLIER_DEFAULT;
        }

        /// <summary>
        ///     modifies this player volume multiplier, either by changing the entry, or by adding a new one.
        /// </summary>
        public static void SetVolumeMultiplier(PlayerRef playerRef, float multiplier)
        {
            PlayerVolumeSettings? existingEntry = PlayerVolumeSettings.FirstOrDefault(x => x.PlayerRef == playerRef);
            if (existingEntry != null)
            {
                // Entries are reference objects, so changing the found entry updates the list in
                // place, and a PlayerRef gets a second entry only if the list is filled some other
                // way.
                existingEntry.VolumeMultiplier = multiplier;
            }
            else
            {
                PlayerVolumeSettings.Add(new PlayerVolumeSettings(playerRef, multiplier));
            }

            GameSettingsChanged?.Invoke();
        }

        protected override void SingletonAwake()
        {
            SetDefaultSettings();

            BralezoLifeCycleManager.GameLeft += LifeCycle_GameLeft;
        }

        private void OnDestroy()
        {
            BralezoLifeCycleManager.GameLeft -= LifeCycle_GameLeft;
        }

        private void LifeCycle_GameLeft()
        {
            // Clears only the volume entries and raises no change event; the selected microphone
            // is kept after leaving a game.
            _playerVolumeSettings.Clear();
        }

        private static void SetDefaultSettings()
        {
            // Goes through the property setter, so awake also writes the name back to the runtime
            // settings and raises GameSettingsChanged.
            SelectedMicrophone = FmodMicrophoneGetter.GetMicrophoneOrDefault(LocalGameSettings.RuntimeSettings.MicrophoneId);
        }
    }
}
