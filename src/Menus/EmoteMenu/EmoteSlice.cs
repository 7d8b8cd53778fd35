/*
 * Draws one wedge of the emote wheel. An Image's radial fill sets the wedge's size, and the icon
 * sits at the wedge's angular midpoint. Appear and Disappear play show and hide animations
 * staggered by a per-index delay. Select and Deselect play animations and tween a blend value that
 * tints the background from its original color toward the current god's color. Each pair cancels
 * its own pending tweens before starting new ones.
 */
using Bralezo.Scripts.CharacterController.Abilities.Emote;
using Bralezo.Scripts.Environment;
using Bralezo.Scripts.Gameplay;
using GodspearP.GTween;
using GodspearP.TweeningAnimations;
using UnityEngine;
using UnityEngine.UI;

namespace Bralezo.Scripts.Menus.EmoteMenu
{
    public class EmoteSlice : MonoBehaviour
    {
        [SerializeField] private Image _slice;
        [SerializeField] private Image _icon;
        [SerializeField] private float _iconDistanceFromCenter = 50f;

        [Header("Animations")]
        [SerializeField] private AnimationSequence _appearAnimation;
        [SerializeField] private AnimationSequence _disappearAnimation;
        [SerializeField] private AnimationSequence _disappearAnimationSelected;
        [SerializeField] private float _appearDelayPerSliceIndex = 0.05f;
        [SerializeField] private float _disappearDelayPerSliceIndex = 0.05f;
        [SerializeField] private AnimationSequence _selectAnimation;
        [SerializeField] private AnimationSequence _deselectAnimation;
        [SerializeField] private LeanTweenData _colorInFadeData;
        [SerializeField] private LeanTweenData _colorOutFadeData;
        [SerializeField] private GodColorSetScriptableObject _selectedColorSet;
        
        /// <summary>
        /// This flag flips as soon as Appear or Disappear is called, while the object is activated
        /// or deactivated only later, when the delay or animation finishes.
        /// </summary>
        private bool _isAppeared = false;
        /// <summary>
        /// The same id holds the pending delayed call for both appearing and non-selected
        /// disappearing, so CancelAppearanceTweens stops whichever one is queued.
        /// </summary>
        private int _appearDelayTweenId;
        private Color _originalBackgroundColor;
        
        public bool IsSelected { get; private set; } = false;
        public EmoteConfig Config { get; private set; }

        private void Awake()
        {
            _appearAnimation.InitialSetup(gameObject, this);
            _disappearAnimation.InitialSetup(gameObject, this);
            _selectAnimation.InitialSetup(gameObject, this);
            _deselectAnimation.InitialSetup(gameObject, this);
            _disappearAnimationSelected.InitialSetup(gameObject, this);
            // The color is captured before any tint is applied, so SetBackgroundColor always
            // blends from the untinted color.
            _originalBackgroundColor = _slice.color;
        }

        private void Start()
        {
            // Resets the appear animation to its starting state and then hides the slice; it stays
            // hidden until Appear's delayed call activates it.
            _appearAnimation.Reset();
            gameObject.SetActive(false);
        }

        private void OnDestroy()
        {
            CancelSelectionTweens();
            CancelAppearanceTweens();
        }

        internal void SetEmote(EmoteConfig emoteConfig)
        {
            Config = emoteConfig;
            _icon.sprite = emoteConfig.EmoteIcon;
        }

        internal void SetTransform(float angle, float angularSize)
        {
            // The fill is a fraction of a full turn, so a 40-degree wedge gives 0.111.
            _slice.fillAmount = angularSize / 360f;
            transform.localRotation = Quaternion.Euler(0, 0,angle);
            
            // calculate icon position
            _icon.transform.rotation = Quaternion.identity;
            RectTransform iconRectTransform = _icon.rectTransform;
            // Image radial-360 origins are Bottom 0, Right 1, Top 2 and Left 3, which map here to
            // -90, 0, 90 and 180 degrees. Adding half the filled arc (fillAmount × 180) in the
            // fill direction finds the wedge's middle. For example, bottom origin, clockwise, fill
            // 0.111 gives -90 - 20 = -110 degrees.
            float fillEdgeAngleDegrees = _slice.fillOrigin * 90f - 90f;
            float fillDirection = _slice.fillClockwise ? -1 : 1;
            float angleDegrees = fillEdgeAngleDegrees + fillDirection * _slice.fillAmount * 180f;
            float angleRadians = angleDegrees * Mathf.Deg2Rad;
            var normalizedIconPosition = new Vector2(Mathf.Cos(angleRadians), Mathf.Sin(angleRadians));
            iconRectTransform.anchoredPosition = normalizedIconPosition * _iconDistanceFromCenter;
        }

        public void Appear(int sliceIndex)
        {
            if(_isAppeared)
                return;
            _isAppeared = true;
            
            CancelAppearanceTweens();
            // A silent deselect snaps the color and select animation back, so a slice left
            // selected from the last opening reappears untinted.
            Deselect(true);
            _appearDelayTweenId = LeanTween.delayedCall(gameObject, _appearDelayPerSliceIndex * sliceIndex, () =>
            {
                gameObject.SetActive(true);
                _appearAnimation.Animate();
            }).id;
        }

        public void Disappear(int sliceIndex)
        {
            if(!_isAppeared)
                return;
            _isAppeared = false;
            
            CancelAppearanceTweens();
            // The selected slice hides immediately with its own animation, while the others wait
            // their index times the disappear delay.
            if (IsSelected)
            {
                _disappearAnimationSelected.Animate(() =>
                {
                    gameObject.SetActive(false);
                });
                return;
            }

            _appearDelayTweenId = LeanTween.delayedCall(gameObject, _disappearDelayPerSliceIndex * sliceIndex, () =>
            {
                _disappearAnimation.Animate(() =>
                {
                    gameObject.SetActive(false);
                });
            }).id;
        }
        
        private void CancelAppearanceTweens()
        {
            _disappearAnimation.Cancel();
            _appearAnimation.Cancel();
            LeanTween.cancel(_appearDelayTweenId);
            _disappearAnimationSelected.Cancel();
        }

        public void Select()
        {
            if(IsSelected)
                return;
            IsSelected = true;
            
            CancelSelectionTweens();
            _selectAnimation.Animate();
            // The tween starts from the current blend value, so interrupting a fade-out continues
            // from the color already shown instead of jumping.
            _colorTweenId = LeanTween.value(_slice.gameObject, _currentColorLerpValue, 1f, _colorInFadeData.Duration)
                .setOnUpdate(SetBackgroundColor)
                .setData(_colorInFadeData).id;
        }
        
        public void Deselect(bool isSilent = false)
        {
            if(!IsSelected)
                return;
            IsSelected = false;
            
            CancelSelectionTweens();
            if(isSilent)
            {
                // The silent path applies the original color at once and records a blend of 0, so
                // later tweens start from there.
                SetBackgroundColor(0f);
                _selectAnimation.Reset();
                return;
            }
            
            _deselectAnimation.Animate();
            _colorTweenId = LeanTween.value(_slice.gameObject, _currentColorLerpValue, 0f, _colorOutFadeData.Duration)
                .setOnUpdate(SetBackgroundColor)
                .setData(_colorOutFadeData).id;
        }

        private void CancelSelectionTweens()
        {
            _selectAnimation.Cancel();
            _deselectAnimation.Cancel();
            LeanTween.cancel(_colorTweenId);
        }

        private int _colorTweenId;
        private float _currentColorLerpValue;
        private void SetBackgroundColor(float lerpValue)
        {
            // The god color is looked up on every update, so the tint follows whichever god is
            // current. A blend of 0 gives the original color and 1 gives the god color.
            _slice.color = Color.Lerp(_originalBackgroundColor, _selectedColorSet.GodColors[GameManager.God.CurrentGod], lerpValue);
            _currentColorLerpValue = lerpValue;
        }
    }
}
