/*
 * Sizes a horizontal UI bar by moving anchors and keeps an optional icon at the fill edge. The
 * icon pulses vertically whenever the component is enabled.
 */
using GodspearP.GTween;
using UnityEngine;
using UnityEngine.UI;

namespace Bralezo.Scripts
{
    public class UIBarController : MonoBehaviour
    {
        [SerializeField] private Image _fillImage;
        [SerializeField] private RectTransform _icon;
        /// <summary>
        /// When set, the fill is driven by 1 - value, so a value of 0.25 fills 75% of the bar.
        /// </summary>
        [SerializeField] private bool _reverseBar;

        Vector3 _originalScale;

        bool _originalScaleSet = false;

        public void SetFill(float value)
        {
            var fillRect = _fillImage.rectTransform;
            var iconRect = _icon;

            if (_reverseBar)
            {
                // Only anchorMax.x moves, so the fill stretches from its left anchor. Clamping
                // keeps out-of-range input between 0 and 1.
                fillRect.anchorMax = new Vector2(Mathf.Clamp01(1 - value), fillRect.anchorMax.y);

                if(iconRect != null)
                {
                    // Setting both icon anchors to the same x pins the icon to the edge of the
                    // fill.
                    iconRect.anchorMin = new Vector2(Mathf.Clamp01(1 - value), iconRect.anchorMin.y );
                    iconRect.anchorMax = new Vector2(Mathf.Clamp01(1 - value), iconRect.anchorMax.y );
                }


                return;
            }

            fillRect.anchorMax = new Vector2(Mathf.Clamp01(value), fillRect.anchorMax.y);

            if (iconRect != null)
            {
                iconRect.anchorMax = new Vector2(Mathf.Clamp01(value), iconRect.anchorMax.y);
                iconRect.anchorMin = new Vector2(Mathf.Clamp01(value), iconRect.anchorMin.y );
            }
        }

        private void OnEnable()
        {
            if(_icon != null)
            {
                // The scale is recorded only on the first enable, so a pulse interrupted by
                // OnDisable cannot leave a squashed scale as the new baseline.
                if (!_originalScaleSet)
                {
                    _originalScale = _icon.transform.localScale;
                    _originalScaleSet = true;
                }

                _icon.transform.localScale = _originalScale;

                _icon.gameObject.LeanScaleY(0.9f, 0.16f).setEaseInOutSine().setLoopPingPong();
            }
        }

        private void OnDisable() 
        {
            if (_icon != null)
            {
                // Cancels the pulse, so enabling again does not stack a second loop.
                _icon.gameObject.LeanCancel();
            }
        }
    }
}
