/*
 * Abstract popup panel: OpenPopup first hands the open data to the subclass through PopupOpened,
 * then activates the GameObject and calls Open(false).
 */
using GodspearP.UIElements;

namespace Bralezo.Scripts.Menus.Popups
{
    /// <summary>
    ///     base class for a popup
    /// </summary>
    public abstract class BasePopup : BaseUIPanel
    {
        protected abstract void PopupOpened(BasePopupOpenData openData);

        public void OpenPopup(BasePopupOpenData openData)
        {
            PopupOpened(openData);

            gameObject.SetActive(true);
            Open(false);
        }
    }
}
