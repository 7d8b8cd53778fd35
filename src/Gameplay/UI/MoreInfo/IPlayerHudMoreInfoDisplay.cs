/*
 * Declares one call to show and one to hide the extra information display.
 */
namespace Bralezo.Scripts.Gameplay.UI.MoreInfo
{
    public interface IPlayerHudMoreInfoDisplay
    {
        void HideMoreInfo();

        void ShowMoreInfo();
    }
}
