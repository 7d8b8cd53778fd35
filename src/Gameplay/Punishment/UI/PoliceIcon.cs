/*
 * Animates a single icon. Appear and Alert activate it, pulse its scale towards _targetScale and
 * back, and play their own sounds. Hide shrinks it almost to nothing before deactivating it. All
 * tweens share one group, so each animation starts by cancelling the previous one. _shown and
 * _hideBusy stop repeated calls from restarting animations, and OnDisable restores the scale and
 * both flags whenever the object turns off.
 */
using GodspearP.GTween;
using Bralezo.Scripts.Audio;
using Bralezo.Scripts.Theme;
using Bralezo.Scripts.Utils;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Punishment.UI
{
    public class PoliceIcon : MonoBehaviour
    {
        [SerializeField] private RectTransform _iconTarget;
        [SerializeField] private BaseSoundEvent _appearSfx;
        [SerializeField] private BaseSoundEvent _alertSfx;
        [SerializeField] private Vector3 _targetScale = new(1.2f, 1.2f, 1);
        [SerializeField] private UiStateHandler _uiStateHandler;
        private readonly LeanTweenGroup _tweenGroup = new();

        private Vector3 _originalScale;
        private bool _shown;
        private bool _hideBusy;
        
        private void Awake()
        {
            _originalScale = _iconTarget.localScale;
        }

        private void OnDisable()
        {
            _tweenGroup.Cancel();
            _shown = false;
            _hideBusy = false;
            _iconTarget.localScale = _originalScale;
        }

        public void Show(bool showAlerted)
        {
            // An icon that is already shown only animates again when a state handler exists and
            // its state differs. Without a handler, repeated Show calls do nothing.
            if (_shown)
            {
                if (_uiStateHandler == null || _uiStateHandler.IsInState(showAlerted)) return;
            }
            
            _uiStateHandler?.ApplyState(showAlerted);
            
            if (showAlerted)
            {
                Alert();
            }
            else
            {
                Appear();
            }
        }

        public void Hide()
        {
            // A second Hide during the shrink is ignored. An icon that was never shown is
            // deactivated at once, without animating.
            if (_hideBusy) return;
            
            if (!_shown)
            {
                gameObject.SetActive(false);
                return;
            }
            
            _shown = false;
            _hideBusy = true;
            _tweenGroup.Cancel();
            // On completion the original scale is restored, so the next Appear starts from full
            // size rather than from 0.01.
            _tweenGroup.Add(LeanTween.scale(_iconTarget, Vector3.one * 0.01f, 0.25f).setOnComplete(() =>
            {
                gameObject.SetActive(false);
                _iconTarget.localScale = _originalScale;
                _hideBusy = false;
            }), true);
        }

        public void Appear()
        {
            // Cancelling first lets a running Hide finish its deactivation before the icon shows.
            _tweenGroup.Cancel();
            gameObject.SetActive(true);
            
            _shown = true;
            
            // The pulse ping-pongs, and then the scale snaps back to _originalScale, whatever
            // scale the tween ended at.
            _tweenGroup.Add(LeanTween.scale(_iconTarget, _targetScale, 0.1f)
            .setEaseInOutSine()
            .setLoopPingPong(2)
            .setOnComplete(() =>
            {
                _iconTarget.localScale = _originalScale;
            }), true);

            _appearSfx?.Play();
        }

        public void Alert()
        {
            _tweenGroup.Cancel();
            gameObject.SetActive(true);
            
            _shown = true;
            
            _tweenGroup.Add(LeanTween.scale(_iconTarget, _targetScale, 0.1f)
                .setEaseInOutSine()
                .setLoopPingPong(2)
                .setOnComplete(() =>
                {
                    _iconTarget.localScale = _originalScale;
                }), true);

            _alertSfx?.Play();
        }
    }
}
