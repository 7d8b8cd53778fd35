/*
 * Generic popup with a title, a message and an OK button that closes it. PopupOpened requires
 * TextPopupOpenData and throws on any other type.
 */
using System;
using TMPro;
using UnityEngine;
using GodspearP.UIElements;

namespace Bralezo.Scripts.Menus.Popups.Implementations
{
    /// <summary>
    /// Generic text popup with title and message display, closeable by pressing OK
    /// </summary>
    public class TextPopup : BasePopup
    {
        #region Serialized Fields

        [SerializeField]
        private TextMeshProUGUI _titleText;

        [SerializeField]
        private TextMeshProUGUI _messageText;

        [SerializeField]
        private ClickableElement _okButton;

        #endregion

        #region Methods

        protected override void Awake()
        {
            base.Awake();
            _okButton.Clicked += OkButton_Clicked;
        }

        private void OnDestroy()
        {
            _okButton.Clicked -= OkButton_Clicked;
        }

        private void OkButton_Clicked(object sender, EventArgs e)
        {
            Close();
        }

        protected override void PopupOpened(BasePopupOpenData openData)
        {
            if (openData is not TextPopupOpenData data)
            {
                // Throwing keeps the popup from showing the texts of a previous open under the
                // wrong data.
                throw new ArgumentException("Invalid open data type", nameof(openData));
            }

            _titleText.text = data.Title;
            _messageText.text = data.Message;
        }

        #endregion
    }

    /// <summary>
    /// Data structure for text popup opening
    /// </summary>
    public class TextPopupOpenData : BasePopupOpenData
    {
        public string Title;
        public string Message;

        /// <summary>
        /// Texts are shown exactly as passed; no formatting is applied.
        /// </summary>
        public TextPopupOpenData(string title, string message)
        {
            Title = title;
            Message = message;
        }
    }
}
