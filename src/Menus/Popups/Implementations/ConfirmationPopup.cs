/*
 * Yes/No confirmation dialog. PopupOpened copies the texts and the two callbacks from
 * ConfirmationPopupOpenData. Each button click runs its callback and then closes the popup.
 * WasClosed drops both callbacks, so a later open with new data can never trigger handlers left
 * over from an earlier request. Button handlers are attached in Awake and detached in OnDestroy,
 * so they live as long as the component.
 */
using System;
using TMPro;
using UnityEngine;
using GodspearP.UIElements;

namespace Bralezo.Scripts.Menus.Popups.Implementations
{
    /// <summary>
    /// Popup that shows a confirmation message with Yes/No options
    /// </summary>
    public class ConfirmationPopup : BasePopup
    {
        #region Serialized Fields

        [SerializeField]
        private TextMeshProUGUI _titleText;

        [SerializeField]
        private TextMeshProUGUI _messageText;

        [SerializeField]
        private ClickableElement _yesButton;

        [SerializeField]
        private ClickableElement _noButton;

        [SerializeField]
        private TextMeshProUGUI _confirmationText;

        [SerializeField]
        private TextMeshProUGUI _declineText;

        #endregion

        #region Instance Fields

        /// <summary>
        /// Callbacks for the current request only; either may be null, in which case the matching
        /// button just closes the popup.
        /// </summary>
        private Action _yesAction;
        private Action _noAction;

        #endregion

        #region Methods

        protected override void Awake()
        {
            base.Awake();
            _yesButton.Clicked += YesButton_Clicked;
            _noButton.Clicked += NoButton_Clicked;
        }

        private void OnDestroy()
        {
            _yesButton.Clicked -= YesButton_Clicked;
            _noButton.Clicked -= NoButton_Clicked;
        }

        /// <summary>
        /// The callback runs before Close, so any popup state it reads is still that of the open
        /// dialog.
        /// </summary>
        private void YesButton_Clicked(object sender, EventArgs e)
        {
            _yesAction?.Invoke();
            Close();
        }

        private void NoButton_Clicked(object sender, EventArgs e)
        {
            _noAction?.Invoke();
            Close();
        }

        protected override void PopupOpened(BasePopupOpenData openData)
        {
            if (openData is not ConfirmationPopupOpenData data)
            {
                // Unlike the timed popups, which log and return, a wrong data type here throws.
                // This stops the dialog from showing stale texts and callbacks.
                throw new ArgumentException("Invalid open data type", nameof(openData));
            }

            _titleText.text = data.Title;
            _messageText.text = data.Message;
            
            _yesAction = data.Accepted;
            _noAction = data.Declined;
            
            _confirmationText.text = data.ConfirmationMessage;
            _declineText.text = data.DeclineMessage;
        }

        /// <summary>
        /// Clearing on every close also covers closes not caused by either button, so neither
        /// callback can fire later.
        /// </summary>
        protected override void WasClosed(bool isSilent)
        {
            base.WasClosed(isSilent);
            _yesAction = null;
            _noAction = null;
        }

        #endregion
    }

    /// <summary>
    /// Data structure for confirmation popup opening
    /// </summary>
    public class ConfirmationPopupOpenData : BasePopupOpenData
    {
        public string Title;
        public string Message;
        public string ConfirmationMessage;
        public string DeclineMessage;
        public Action Accepted;
        public Action Declined;

        /// <summary>
        /// Both callbacks are optional; with the defaults, Yes and No only close the popup.
        /// </summary>
        public ConfirmationPopupOpenData(string title, string message, string confirmationMessage, string declineMessage, Action accepted = null, Action declined = null)
        {
            Title = title;
            Message = message;
            ConfirmationMessage = confirmationMessage;
            DeclineMessage = declineMessage;
            Accepted = accepted;
            Declined = declined;
        }
    }
}
