/*
 * Holds a single popup request: its type, open data, delay and a callback for when it closes. The
 * constructor copies each argument into the matching public field without any checks.
 */
using System;

namespace Bralezo.Scripts.Menus.Popups
{
    /// <summary>
    /// Data structure to hold information about popups in the queue
    /// </summary>
    public class PopUpQueueElement
    {
        #region Instance Fields

        public PopupType PopupType;
        public BasePopupOpenData OpenData;
        public float Delay;
        /// <summary>
        /// May be null when the caller needs no notice of the close.
        /// </summary>
        public Action OnPopupClosed;

        #endregion

        #region Constructors

        public PopUpQueueElement(PopupType popupType, BasePopupOpenData openData, float delay, Action onPopupClosed)
        {
            PopupType = popupType;
            OpenData = openData;
            Delay = delay;
            OnPopupClosed = onPopupClosed;
        }

        #endregion
    }
}
