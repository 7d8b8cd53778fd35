using Fusion;

namespace Bralezo.Scripts.Menus.SettingsMenu
{
    /// <summary>
    ///     class used to contain data about the volume multiplier settings of a player
    /// </summary>
    public class PlayerVolumeSettings
    {
        public PlayerRef PlayerRef { get; set; }
        public float VolumeMultiplier { get; set; }

        public PlayerVolumeSettings(PlayerRef playerRef, float multiplier)
        {
            PlayerRef = playerRef;
            VolumeMultiplier = multiplier;
        }
    }
}
