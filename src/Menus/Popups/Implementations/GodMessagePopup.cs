/*
 * Timed message popup themed by a god. PopupOpened sets the title and description, picks the god's
 * icon sprite, and colors the icon outline and the background from two separate color sets. It
 * then closes itself after `_openTime` seconds. Reopening cancels the earlier timer and restarts
 * the countdown, and OnDestroy cancels any pending close.
 */
using ChocDino.UIFX;
using Bralezo.Scripts.Environment;
using Bralezo.Scripts.Gameplay.UI;
using Bralezo.Scripts.Utils;
using GodspearP.GTween;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Bralezo.Scripts.Menus.Popups.Implementations
{
    public class GodMessagePopup : BasePopup
    {
        #region Serialized Fields
        
        [SerializeField] 
        private TextMeshProUGUI _titleText;
        [SerializeField] 
        private TextMeshProUGUI _descriptionText;
        [SerializeField] 
        private Image _godIconImage;
        [SerializeField] OutlineFilter _godIconOutlineFilter;

        /// <summary>
        /// Icon outline and background read from separate color sets, so the same god can use
        /// different palettes for the two.
        /// </summary>
        [SerializeField] GodColorSet _colorSetIcon;
        [SerializeField] Image _backgroundImage;
        [SerializeField] GodColorSet _colorSetBackground;
        
        [SerializeField] 
        private float _openTime = 3f;
        
        private int _closeTweenId;
        #endregion

        #region Methods
        
        protected override void PopupOpened(BasePopupOpenData openData)
        {
            if (openData is not GodMessagePopupOpenData popupData)
            {
                // Returning here also skips the auto-close, so the popup stays open with its
                // previous contents.
                Debug.LogError("GodMessagePopup: OpenData is not of type GodMessagePopupOpenData");
                return;
            }
            
            _titleText.text = popupData.Title;
            _descriptionText.text = popupData.Message;
            
            _godIconImage.sprite = GameHUD.Instance.GodSprites[popupData.God];
            _godIconOutlineFilter.Color = _colorSetIcon.GodColorSetScriptableObject.GodColors[popupData.God]; 
            _backgroundImage.color = _colorSetBackground.GodColorSetScriptableObject.GodColors[popupData.God]; 

            // Cancel before rescheduling so only the newest open decides when the popup closes.
            LeanTween.cancel(_closeTweenId);
            _closeTweenId = LeanTween.delayedCall(_openTime, () => Close()).id;
            
            #endregion
        }

        private void OnDestroy()
        {
            LeanTween.cancel(_closeTweenId);
        }
    }

    public class GodMessagePopupOpenData : BasePopupOpenData
    {
        #region Properties
        
        public string Title { get; set; }
        public string Message { get; set; }
        public Gods God { get; set; }
        #endregion
    }
}
