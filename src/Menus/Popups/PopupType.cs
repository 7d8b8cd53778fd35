/*
 * Kinds of popup the menus can show. The values count up from zero, so reordering entries changes
 * each stored number.
 */
namespace Bralezo.Scripts.Menus.Popups
{
    public enum PopupType
    {
        TextMessage,
        HowToPlay,
        RewardGranted,
        GodMessage,
        FullScreenBlackBackgroundMessage,
        GatherOfferings,
        GodEvent,
        GameIntro,
        Confirmation,
        Achievement,
    }
}
