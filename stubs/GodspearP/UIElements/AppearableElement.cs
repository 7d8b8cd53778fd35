// Stand-in for GodspearP.UIElements' AppearableElement (working): an element that appears and disappears, with
// its animations when not silent and a CanvasGroup on its object (if any) shown and hidden; Appeared is raised
// once it has appeared.
using System;
using GodspearP.TweeningAnimations;
using UnityEngine;

namespace GodspearP.UIElements
{
    public class AppearableElement : MonoBehaviour
    {
        [SerializeField] private bool _startVisible = true;
        [SerializeField] private AnimationSequence _appearAnimation = new AnimationSequence();
        [SerializeField] private AnimationSequence _disappearAnimation = new AnimationSequence();

        private bool _isSetUp;
        private bool _isVisible;
        private int _change;

        public event EventHandler Appeared;

        public bool IsVisible
        {
            get
            {
                SetUp();
                return _isVisible;
            }
        }

        private void Awake() => SetUp();

        public void Appear() => Appear(false, null);

        public void Appear(bool isSilent) => Appear(isSilent, null);

        /// <summary>
        /// Shows the element; the appear animation plays unless silent, then Appeared is raised and onComplete
        /// runs.
        /// </summary>
        public void Appear(bool isSilent, Action onComplete)
        {
            SetUp();
            int change = ++_change;
            _isVisible = true;
            _disappearAnimation.Cancel();
            ApplyVisibility(true);
            Action appeared = () =>
            {
                if (change != _change)
                {
                    return;
                }

                Appeared?.Invoke(this, EventArgs.Empty);
                onComplete?.Invoke();
            };
            if (isSilent)
            {
                appeared();
            }
            else
            {
                _appearAnimation.Animate(appeared);
            }
        }

        public void Disappear() => Disappear(false, null);

        public void Disappear(bool isSilent) => Disappear(isSilent, null);

        /// <summary>
        /// Hides the element once the disappear animation has played (at once when silent), then runs onComplete.
        /// </summary>
        public void Disappear(bool isSilent, Action onComplete)
        {
            SetUp();
            int change = ++_change;
            _isVisible = false;
            _appearAnimation.Cancel();
            Action disappeared = () =>
            {
                if (change != _change)
                {
                    return;
                }

                ApplyVisibility(false);
                onComplete?.Invoke();
            };
            if (isSilent)
            {
                disappeared();
            }
            else
            {
                _disappearAnimation.Animate(disappeared);
            }
        }

        private void SetUp()
        {
            if (_isSetUp)
            {
                return;
            }

            _isSetUp = true;
            _isVisible = _startVisible;
            _appearAnimation.InitialSetup(gameObject, this);
            _disappearAnimation.InitialSetup(gameObject, this);
            ApplyVisibility(_isVisible);
        }

        private void ApplyVisibility(bool visible)
        {
            CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
            if (canvasGroup != null)
            {
                canvasGroup.alpha = visible ? 1f : 0f;
                canvasGroup.interactable = visible;
                canvasGroup.blocksRaycasts = visible;
            }
        }
    }
}
