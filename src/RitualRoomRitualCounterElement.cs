/*
 * Lets callers tint the background fade image and later restore its original colour. The original
 * colour is captured lazily on the first call of either method, so restore returns to whatever
 * colour the image had at that first call.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Bralezo.Scripts
{
    public class RitualRoomRitualCounterElement : MonoBehaviour
    {
        [SerializeField]
        private Image _backgroundFade;
        [SerializeField]
        private Image _ring;

        private Color _defaultBackgroundFadeColor;
        private bool _hasCapturedDefaultColor;

        public void SetBackgroundFadeColor(Color color) {
            CaptureDefaultBackgroundFadeColor();
            _backgroundFade.color = color;
        }

        public void RestoreDefaultBackgroundFadeColor() {
            CaptureDefaultBackgroundFadeColor();
            _backgroundFade.color = _defaultBackgroundFadeColor;
        }

        private void CaptureDefaultBackgroundFadeColor() {
            if (_hasCapturedDefaultColor) { return; }

            _defaultBackgroundFadeColor = _backgroundFade.color;
            _hasCapturedDefaultColor = true;
        }
    }
}
