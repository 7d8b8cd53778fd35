/*
 * Wraps an appearable crosshair element. Appear and Disappear forward to it, optionally without
 * animation. SwitchState sets the suspicious or not-suspicious sprite and plays the switch
 * animation only when the element is visible.
 */
using GodspearP.TweeningAnimations;
using GodspearP.UIElements;
using UnityEngine;
using UnityEngine.UI;

namespace Bralezo.Scripts.Gameplay.UI.Crosshair
{
    [RequireComponent(typeof(AppearableElement))]
    public class PlayerSuspicionCrosshair : MonoBehaviour
    {
        [SerializeField] private Image _crosshairImage;
        [SerializeField] private Sprite _suspiciousSprite;
        [SerializeField] private Sprite _notSuspiciousSprite;
        [SerializeField] private AnimationSequence _switchStateAnimation;
        
        private AppearableElement _element;

        private void Awake()
        {
            _element = GetComponent<AppearableElement>();
            // The switch animation is set up once here, before SwitchState can play it.
            _switchStateAnimation.InitialSetup(gameObject, this);
        }

        public void Appear(bool isSilent = false)
        {
            _element.Appear(isSilent);
        }

        public void Disappear(bool isSilent = false)
        {
            _element.Disappear(isSilent);
        }
        
        public void SwitchState(bool isSuspicious)
        {
            if (_element.IsVisible)
            {
                _switchStateAnimation.Animate();
            }
            // The sprite changes even while the element is hidden, so the next Appear shows the
            // right state.
            _crosshairImage.sprite = isSuspicious ? _suspiciousSprite : _notSuspiciousSprite;
        }
    }
}
