/*
 * Holds the title, message text and icon sprite passed to an achievement popup when it opens.
 */
using UnityEngine;

namespace Bralezo.Scripts.Menus.Popups.Implementations.AchievementPopup
{
    public class AchievementPopupOpenData : BasePopupOpenData
    {
        public string Title { set; get; }
        public string Message { set; get; }
        public Sprite Icon { set; get; }
    }
}
