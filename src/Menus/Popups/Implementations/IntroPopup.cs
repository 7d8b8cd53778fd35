/*
 * Welcome popup built around a postcard. Opening it disables character controls, unlocks the
 * cursor and writes the player's name into the greeting. Clicking the postcard hides its front and
 * opens the back panel. The OK and skip buttons both close the popup. Closing restores controls
 * and cursor lock, and flips the postcard back to its front for the next open.
 */
using System;
using Bralezo.Scripts.Gameplay;
using Bralezo.Scripts.Gameplay.LocalPlayer;
using GodspearP.UIElements;
using TMPro;
using UnityEngine;

namespace Bralezo.Scripts.Menus.Popups.Implementations
{
    public class IntroPopup : BasePopup
    {
        #region Serialized Fields
        
        [SerializeField] 
        private ClickableElement _okButton;
        
        [SerializeField] 
        private ClickableElement _skipIntroButton;
        
        [SerializeField] 
        private ClickableElement _clickablePostCard;
        
        [SerializeField] 
        private AppearableElement _clickablePostcardAppearableElement;
        
        [SerializeField] 
        private BaseUIPanel _backOfPostcardPanel;

        [SerializeField]
        private TextMeshProUGUI _nameText;
        
        /// <summary>
        /// Only the exact token "{name}" is replaced. For example, "Welcome, {name}!" with the name
        /// Player1 becomes "Welcome, Player1!", and a format without the token is shown unchanged.
        /// </summary>
        [SerializeField]
        [Tooltip("Write {name} to insert the player's name")]
        private string _nameTextFormat = "Welcome, {name}!";
        #endregion

        #region Methods
        
        protected override void Awake()
        {
            base.Awake();
            _okButton.Clicked += OkButton_Clicked;
            // Skip uses the same handler as OK, so both just close the popup.
            _skipIntroButton.Clicked += OkButton_Clicked;
            _clickablePostCard.Clicked += ClickablePostCard_Clicked;
        }
        
        private void OnDestroy()
        {
            _okButton.Clicked -= OkButton_Clicked;
            _skipIntroButton.Clicked -= OkButton_Clicked;
            _clickablePostCard.Clicked -= ClickablePostCard_Clicked;
        }
    
        protected override void PopupOpened(BasePopupOpenData openData)
        {
            GameManager.Input.DisableCharacterControls(gameObject);
            GameManager.Input.UnlockCursor(gameObject);
            _nameText.text = _nameTextFormat.Replace("{name}", LocalPlayerSettings.PlayerName);
        }

        private void ClickablePostCard_Clicked(object sender, EventArgs e)
        {
            _clickablePostcardAppearableElement.Disappear(false);
            _backOfPostcardPanel.Open(false);
        }
    
        private void OkButton_Clicked(object sender, EventArgs e)
        {
            Close();
        }

        protected override void WasClosed(bool isSilent)
        {
            // The postcard reset below means a reopen always starts on the front side, even if the
            // back was shown last time.
            base.WasClosed(isSilent);
            
            GameManager.Input.EnableCharacterControls(gameObject);
            GameManager.Input.LockCursor(gameObject);
            _backOfPostcardPanel.Close(false);
            _clickablePostcardAppearableElement.Appear(false);
        }

        #endregion
    }
}
