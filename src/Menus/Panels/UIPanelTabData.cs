/*
 * Serializable inspector entry pairing a tab toggle with the panel it shows.
 */
using GodspearP.UIElements;

namespace Bralezo.Scripts.Menus.Panels
{
    [System.Serializable]
    public class UIPanelTabData
    {
        public ToggleableElement PanelToggle;
        public BaseUIPanel Panel;
    }
}
