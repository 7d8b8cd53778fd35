/*
 * Shows a god-themed event banner. PopupOpened sets the title, the god icon, the outline color and
 * the tint of every decorative image, optionally plays a voice line, and schedules an auto-close.
 * WasOpened either jumps straight to the final layout (silent open) or runs a chained animation:
 * background fade, then decorative width, then decorative height, then icon scale and title fade
 * together. Every animation tween id goes into one list, so a new open, a close or destruction can
 * cancel whatever is in flight. The auto-close timer is tracked on its own.
 */
using System.Collections.Generic;
using ChocDino.UIFX;
using FMODUnity;
using Bralezo.Scripts.Audio;
using Bralezo.Scripts.Environment;
using Bralezo.Scripts.Gameplay.UI;
using Bralezo.Scripts.Utils;
using GodspearP.GTween;
using GodspearP.UIElements;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Bralezo.Scripts.Menus.Popups.Implementations
{
    public class GodEventPopUp : BasePopup
    {
        #region Serialized Fields
        
        [SerializeField] private TMP_Text _titleText;
        [SerializeField] private GodVoiceLinePlayer _voiceLinePlayer;
        [SerializeField] private Image _godIconImage;
        [SerializeField] private OutlineFilter _godIconOutlineFilter;
        [SerializeField] private GodColorSet _godColorSet;
        [SerializeField] private Image[] _decorativeImages;
        
        // Animation components
        [SerializeField] private CanvasGroup _backgroundCanvasGroup;
        [SerializeField] private AppearableElement _backgroundAppearableElement;
        [SerializeField] private RectTransform _decorativeElement;
        [SerializeField] private RectTransform _iconTransform;
        [SerializeField] private CanvasGroup _titleCanvasGroup;
        [SerializeField] private AppearableElement _titleAppearableElement;
        [SerializeField] private float _backgroundFadeDuration = 0.4f;
        [SerializeField] private float _decorativeWidthDuration = 0.35f;
        [SerializeField] private float _decorativeHeightDuration = 0.35f;
        [SerializeField] private float _iconAndTitleDuration = 0.4f;
        [SerializeField] private float _disappearDuration = 0.35f;
        /// <summary>
        /// Seconds from PopupOpened until the popup closes itself.
        /// </summary>
        [SerializeField] private float _openTime = 4f;
        
        private int _closeTweenId;
        [SerializeField] private StudioEventEmitter _popupOpenSound;
        #endregion

        #region Instance Fields
        
        /// <summary>
        /// Ids of animation tweens started since the last cancel, including the close fade. It does
        /// not include the auto-close timer.
        /// </summary>
        private readonly List<int> _animationTweenIds = new();
        #endregion

        #region Methods
        
        protected override void Awake()
        {
            base.Awake();
            
            // Starts collapsed and transparent so the first animated open grows from nothing.
            SetInitialAnimationState();
            // SetInitialAnimationState turns raycast blocking on, so it is switched back off here
            // to keep the hidden popup from catching clicks.
            _backgroundCanvasGroup.blocksRaycasts = false;
        }

        protected override void PopupOpened(BasePopupOpenData openData)
        {
            if (openData is not GodEventPopupOpenData popupData)
            {
                Debug.LogError("GodEventPopUp: OpenData is not of type GodEventPopupOpenData");
                return;
            }

            _titleText.text = popupData.Message;
            _godIconImage.sprite = GameHUD.Instance.GodSprites[popupData.God];

            // The god's palette entry is cast to a Unity Color and applied to both the icon
            // outline and every decorative image.
            var godColor = (Color)_godColorSet.GodColorSetScriptableObject.GodColors[popupData.God];
            _godIconOutlineFilter.Color = godColor;

            foreach (var decorativeImage in _decorativeImages)
            {
                decorativeImage.color = godColor;
            }
            
            // The voice line plays only when a config is supplied; the null-conditional calls also
            // tolerate an unassigned player.
            if (popupData.VoiceLineGodConfig != null)
            {
                _voiceLinePlayer?.SetVoiceLine(popupData.VoiceLineGodConfig);
                _voiceLinePlayer?.Play();
            }

            // Cancelling first makes a reopen restart the full countdown instead of closing early
            // on the older timer.
            LeanTween.cancel(_closeTweenId);
            _closeTweenId = LeanTween.delayedCall(_openTime, () => Close()).id;
        }

        protected override void WasOpened(bool isSilent)
        {
            // A silent open skips the sound and animation and snaps every element to its final
            // state.
            if (isSilent)
            {
                SetOpenState();
                return;
            }

            PlayOpenAnimation();
        }

        protected override void WasClosed(bool isSilent)
        {
            // Stops any open animation still running, so it can't keep fading in while the close
            // fade plays.
            CancelAnimationTweens();
            // Raycast blocking ends immediately, before the fade-out finishes.
            _backgroundCanvasGroup.blocksRaycasts = false;
            if (isSilent)
            {
                _backgroundCanvasGroup.alpha = 0f;
                return;
            }

            // The fade-out is tracked in the same list, so a reopen during the fade cancels it
            // before the open animation resets alpha.
            _animationTweenIds.Add(LeanTween.alphaCanvas(_backgroundCanvasGroup, 0f, _disappearDuration)
                .setEaseInCubic().id);
        }

        private void OnDestroy()
        {
            CancelAnimationTweens();
            LeanTween.cancel(_closeTweenId);
        }

        /// <summary>
        /// Resetting to the initial state makes an interrupted or repeated open start again from
        /// zero instead of from a partial scale.
        /// </summary>
        private void PlayOpenAnimation()
        {
            CancelAnimationTweens();
            SetInitialAnimationState();

            _popupOpenSound.Play();
            // Each step creates the next one in its completion callback. Cancelling the currently
            // running step's id therefore stops the rest of the chain, because later steps don't
            // exist yet.
            _animationTweenIds.Add(LeanTween.alphaCanvas(_backgroundCanvasGroup, 1f, _backgroundFadeDuration)
                .setEaseOutCubic()
                .setOnComplete(AnimateDecorativeWidth)
                .id);
        }

        private void AnimateDecorativeWidth()
        {
            _animationTweenIds.Add(
                LeanTween.scaleX(_decorativeElement.gameObject, 1f, _decorativeWidthDuration)
                    .setEaseOutExpo()
                    .setOnComplete(AnimateDecorativeHeight)
                    .id);
        }

        private void AnimateDecorativeHeight()
        {
            _animationTweenIds.Add(
                LeanTween.scaleY(_decorativeElement.gameObject, 1f, _decorativeHeightDuration)
                    .setEaseOutBack()
                    .setOnComplete(AnimateIconAndTitle)
                    .id);
        }

        /// <summary>
        /// The icon and the title use the same duration, so they finish together as the last step
        /// of the chain.
        /// </summary>
        private void AnimateIconAndTitle()
        {
            _animationTweenIds.Add(
                LeanTween.scale(_iconTransform.gameObject, Vector3.one, _iconAndTitleDuration)
                    .setEaseOutBack()
                    .id);

            _animationTweenIds.Add(
                LeanTween.alphaCanvas(_titleCanvasGroup, 1f, _iconAndTitleDuration)
                    .setEaseOutCubic()
                    .id);
        }

        private void SetInitialAnimationState()
        {
            _backgroundAppearableElement.Appear(true);
            _titleAppearableElement.Appear(true);
            _backgroundCanvasGroup.alpha = 0f;
            _backgroundCanvasGroup.blocksRaycasts = true;
            // The decorative element starts as a thin sliver: zero width and 5% height. Width
            // expands first, then height, with both ending at 1.
            _decorativeElement.localScale = new Vector3(0f, 0.05f, 1f);
            _iconTransform.localScale = Vector3.zero;
            _titleCanvasGroup.alpha = 0f;
        }

        /// <summary>
        /// Used for silent opens; it cancels running tweens first so no animation overrides the
        /// snapped values.
        /// </summary>
        private void SetOpenState()
        {
            CancelAnimationTweens();
            _backgroundAppearableElement.Appear(true);
            _titleAppearableElement.Appear(true);
            _backgroundCanvasGroup.alpha = 1f;
            _backgroundCanvasGroup.blocksRaycasts = true;
            _decorativeElement.localScale = Vector3.one;
            _iconTransform.localScale = Vector3.one;
            _titleCanvasGroup.alpha = 1f;
        }

        /// <summary>
        /// The list is cleared after cancelling so the same ids are never cancelled again on a
        /// later call.
        /// </summary>
        private void CancelAnimationTweens()
        {
            foreach (var tweenId in _animationTweenIds)
            {
                LeanTween.cancel(tweenId);
            }

            _animationTweenIds.Clear();
        }
        #endregion
    }

    /// <summary>
    /// Open data for GodEventPopUp. God selects the sprite and colors, and VoiceLineGodConfig may
    /// be null to play no voice line.
    /// </summary>
    public class GodEventPopupOpenData : BasePopupOpenData
    {
        #region Properties

        public string Message { get; set; }
        public Gods God { get; set; }
        public VoiceLineGodConfig VoiceLineGodConfig { get; set; }
        #endregion
    }
}
