/*
 * Shows an achievement notification. When opened with achievement data it plays a sound, fills in
 * the title, description and icon, then schedules its own close after `_openTime` seconds. The
 * pending close is tracked by a single tween id. Reopening cancels the earlier timer and starts a
 * fresh countdown, and destruction cancels it so the callback can't reach a destroyed object.
 */
using ChocDino.UIFX;
using DistantLands.Cozy.Data;
using FMODUnity;
using Bralezo.Scripts.Environment;
using Bralezo.Scripts.Gameplay;
using Bralezo.Scripts.Gameplay.UI;
using GodspearP.GTween;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Bralezo.Scripts.Menus.Popups.Implementations.AchievementPopup
{
    public class AchievementPopup : BasePopup
    {
        #region Serialized Fields
        
        [SerializeField] 
        private TextMeshProUGUI _titleText;
        [SerializeField] 
        private TextMeshProUGUI _descriptionText;
        [SerializeField] 
        private Image _icon;
        
        [SerializeField] 
        private float _openTime = 3f;
        
        /// <summary>
        /// Id of the pending auto-close call; reassigned on every open so only the latest countdown
        /// stays alive.
        /// </summary>
        private int _closeTweenId;
        [SerializeField] private StudioEventEmitter _achievementSound;
        #endregion

        #region Methods
        
        protected override void PopupOpened(BasePopupOpenData openData)
        {
            // On a wrong data type it logs and returns before scheduling a close, so the popup
            // stays open until something else closes it.
            if (openData is not AchievementPopupOpenData popupData)
            {
                Debug.LogError("AchievementPopup: OpenData is not of type AchievementPopupOpenData");
                return;
            }
            _achievementSound.Play();
            _titleText.text = popupData.Title;
            _descriptionText.text = popupData.Message;
            _icon.sprite = popupData.Icon;

            LeanTween.cancel(_closeTweenId);
            _closeTweenId = LeanTween.delayedCall(_openTime, () => Close()).id;
        }

        /// <summary>
        /// Opens without supplying open data and restarts the same auto-close timer, cancelling any
        /// countdown already running.
        /// </summary>
        public void Show()
        {
            Open();
            
            LeanTween.cancel(_closeTweenId);
            _closeTweenId = LeanTween.delayedCall(_openTime, () => Close()).id;
            
            #endregion
        }

        private void OnDestroy()
        {
            LeanTween.cancel(_closeTweenId);
        }
    }
}
