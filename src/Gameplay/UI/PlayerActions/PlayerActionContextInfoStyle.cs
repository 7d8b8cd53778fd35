/*
 * Display styles for a player action's context info.
 */
namespace Bralezo.Scripts.Gameplay.UI.PlayerActions
{
    public enum PlayerActionContextInfoStyle
    {
        Hidden,
        Active,
        /// <summary>
        /// Possible is 2 and Impossible is 4, which sit after Hidden 0 and Active 1.
        /// </summary>
        Possible = 1 << 1,
        Impossible = 1 << 2
    }
}
