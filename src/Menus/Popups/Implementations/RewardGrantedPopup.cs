/*
 * Timed reward notification. PopupOpened plays a sound and fills in the texts. It shows the reward
 * god's icon, or hides the icon when the god is Gods.None. It colors the outline and background
 * from two color sets, then schedules a close. The close delay comes from the open data when that
 * value is positive, otherwise from `_openTime`. Reopening cancels the earlier timer, and
 * OnDestroy cancels any pending close.
 */
using ChocDino.UIFX;
using DistantLands.Cozy.Data;
using FMODUnity;
using Bralezo.Scripts.Environment;
using Bralezo.Scripts.Gameplay;
using Bralezo.Scripts.Gameplay.UI;
using Bralezo.Scripts.Utils;
using GodspearP.GTween;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Bralezo.Scripts.Menus.Popups.Implementations
{
    public class RewardGrantedPopup : BasePopup
    {
        #region Serialized Fields
        
        [SerializeField] 
        private TextMeshProUGUI _titleText;
        [SerializeField] 
        private TextMeshProUGUI _descriptionText;
        [SerializeField] 
        private Image _godIconImage;
        [SerializeField] OutlineFilter _godIconOutlineFilter;

        [SerializeField] GodColorSet _colorSetIcon;
        [SerializeField] Image _backgroundImage;
        [SerializeField] GodColorSet _colorSetBackground;
        
        [SerializeField] 
        private float _openTime = 3f;
        [SerializeField] private StudioEventEmitter _popupOpenSound;
        
        private int _closeTweenId;
        #endregion

        #region Methods
        
        protected override void PopupOpened(BasePopupOpenData openData)
        {
            if (openData is not RewardGrantedPopupOpenData popupData)
            {
                // Returning here also skips the auto-close, so the popup stays open.
                Debug.LogError("RewardGrantedPopup: OpenData is not of type RewardGrantedPopupOpenData");
                return;
            }
            _popupOpenSound.Play();
            _titleText.text = popupData.Title;
            _descriptionText.text = popupData.Message;
            
            // With Gods.None the icon is hidden, but the two color lookups below still run with
            // None as the key.
            if (popupData.RewardGod == Gods.None)
            {
                _godIconImage.gameObject.SetActive(false);
            }
            else
            {
                _godIconImage.sprite = GameHUD.Instance.GodSprites[popupData.RewardGod];
                // The icon is re-enabled explicitly because an earlier None reward may have hidden
                // it.
                _godIconImage.gameObject.SetActive(true);
            }
            _godIconOutlineFilter.Color = _colorSetIcon.GodColorSetScriptableObject.GodColors[popupData.RewardGod]; 
            _backgroundImage.color = _colorSetBackground.GodColorSetScriptableObject.GodColors[popupData.RewardGod];

            LeanTween.cancel(_closeTweenId);
            // Duration takes priority only when positive. For example, Duration 5 closes after 5
            // seconds, while Duration 0 or a negative value falls back to `_openTime` (3 by
            // default).
            _closeTweenId = LeanTween.delayedCall(openData.Duration > 0 ? openData.Duration : _openTime, () => Close()).id;
        }

        private void OnDestroy()
        {
            LeanTween.cancel(_closeTweenId);
        }
        #endregion
    }

    public class RewardGrantedPopupOpenData : BasePopupOpenData
    {
        #region Properties
        
        public string Title { get; private set; }
        
        public string Message { get; private set; }
        
        public Gods RewardGod { get; private set; }
        
        public bool IsWrath { get; private set; }
        #endregion

        #region Constructors
        
        /// <summary>
        /// Values are set only here, since every property has a private setter.
        /// </summary>
        public RewardGrantedPopupOpenData(string title, string message, Gods rewardGod, bool isWrath)
        {
            Title = title;
            Message = message;
            RewardGod = rewardGod;
            IsWrath = isWrath;
        }
        #endregion
    }
}
