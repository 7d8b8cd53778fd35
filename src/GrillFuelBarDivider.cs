/*
 * Marks a divider on a UI bar and blinks its image toward a highlight colour whenever the bar
 * passes it. A blink is a tween up to 1, chained on completion to a tween back to 0. Both drive
 * one shared value that blends between the colour captured in Awake and the blink colour.
 */
using GodspearP.GTween;
using UnityEngine;
using UnityEngine.UI;

namespace Bralezo.Scripts
{
    public class GrillFuelBarDivider : MonoBehaviour, IUiBarDividerObject
    {
        [SerializeField]
        private Image _blinkImage;
        [SerializeField]
        private Color _blinkColor;
        [SerializeField]
        private LeanTweenData _blinkInTween;
        [SerializeField]
        private LeanTweenData _blinkOutTween;
        private RectTransform _rectTransform;
        private float _colorTweenValue;
        private Color _originalColor;

        private int _tweenId;

        public GameObject GameObject => gameObject;
        public RectTransform RectTransform => _rectTransform;

        private void Awake()
        {
            _rectTransform = GetComponent<RectTransform>();
            _originalColor = _blinkImage.color;
        }

        public void UiBarPassedDivider()
        {
            // Restarting from the current shared value, not 0, keeps a blink retriggered mid-fade
            // from jumping in colour. The stored id is replaced by the fade-out tween's id, so a
            // retrigger cancels that tween as well.
            LeanTween.cancel(_tweenId);
            _tweenId = LeanTween.value(_colorTweenValue, 1, _blinkInTween.Duration)
                .setData(_blinkInTween)
                .setOnUpdate((float val) =>
                {
                    SetTweenValue(val);
                })
                .setOnComplete(() =>
                {
                    _tweenId = LeanTween.value(_colorTweenValue, 0, _blinkOutTween.Duration)
                        .setData(_blinkOutTween)
                        .setOnUpdate((float val) =>
                        {
                            SetTweenValue(val);
                        })
                        .id;
                })
                .id;
        }

        private void SetTweenValue(float tweenValue)
        {
            _colorTweenValue = tweenValue;
            // 0 shows the original colour, 1 the blink colour, and 0.5 the halfway mix.
            _blinkImage.color = Color.Lerp(_originalColor, _blinkColor, tweenValue);
        }
    }
}
