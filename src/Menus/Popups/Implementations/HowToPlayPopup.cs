/*
 * Instructions popup closed with its OK button. While it is open, character controls are disabled
 * and the cursor is unlocked. Both are restored on close, with the popup's own GameObject passed
 * to each input call.
 */
using System;
using Bralezo.Scripts.Gameplay;
using GodspearP.UIElements;
using UnityEngine;

namespace Bralezo.Scripts.Menus.Popups.Implementations
{
    public class HowToPlayPopup : BasePopup
    {
        #region Serialized Fields
        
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

        /// <summary>
        /// Paired with WasClosed, which re-enables the controls and relocks the cursor with the
        /// same GameObject.
        /// </summary>
        protected override void PopupOpened(BasePopupOpenData openData)
        {
            GameManager.Input.DisableCharacterControls(gameObject);
            GameManager.Input.UnlockCursor(gameObject);
        }

        protected override void WasClosed(bool isSilent)
        {
            base.WasClosed(isSilent); 
            
            GameManager.Input.EnableCharacterControls(gameObject);
            GameManager.Input.LockCursor(gameObject);
        }

        #endregion
    }
}
