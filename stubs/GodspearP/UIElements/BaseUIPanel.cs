// Stand-in for GodspearP.UIElements' BaseUIPanel (working): a panel that opens and closes, with the Opened/Closed
// events (sender: the panel), the WasOpened/WasClosed hooks, an open/close animation (the open one also makes the
// elements it lists appear), and a CanvasGroup on its object (if any) shown and hidden with it. A panel starts closed.
using System;
using GodspearP.TweeningAnimations;
using UnityEngine;

namespace GodspearP.UIElements
{
    public class BaseUIPanel : MonoBehaviour
    {
        [SerializeField] private AnimationSequence _openAnimation = new AnimationSequence();
        [SerializeField] private AnimationSequence _closeAnimation = new AnimationSequence();

        private CanvasGroup _canvasGroup;
        private bool _interactablesEnabled = true;
        private int _visibilityChange;

        public event EventHandler Opened;

        public event EventHandler Closed;

        public bool IsOpen { get; private set; }

        /// <summary>
        /// Open does nothing while this is false.
        /// </summary>
        protected virtual bool CanBeOpened => true;

        protected virtual void Awake()
        {
            _canvasGroup = GetComponent<CanvasGroup>();
            _openAnimation.InitialSetup(gameObject, this);
            _closeAnimation.InitialSetup(gameObject, this);
            ApplyVisibility(IsOpen);
        }

        public void Open() => Open(false);

        /// <summary>
        /// Opens the panel unless it is open already or cannot be opened: it shows, WasOpened runs, Opened is
        /// raised, and the open animation plays (jumps to its end when silent).
        /// </summary>
        public void Open(bool isSilent)
        {
            if (IsOpen || !CanBeOpened)
            {
                return;
            }

            IsOpen = true;
            _visibilityChange++;
            _closeAnimation.Cancel();
            ApplyVisibility(true);
            WasOpened(isSilent);
            Opened?.Invoke(this, EventArgs.Empty);
            _openAnimation.Animate(null, isSilent);
        }

        public void Close() => Close(false);

        /// <summary>
        /// Closes the panel if it is open: WasClosed runs, Closed is raised, and it hides once the close animation
        /// has played (at once when silent).
        /// </summary>
        public void Close(bool isSilent)
        {
            if (!IsOpen)
            {
                return;
            }

            IsOpen = false;
            int change = ++_visibilityChange;
            _openAnimation.Cancel();
            WasClosed(isSilent);
            Closed?.Invoke(this, EventArgs.Empty);
            if (isSilent)
            {
                ApplyVisibility(false);
                return;
            }

            _closeAnimation.Animate(() =>
            {
                // Reopened meanwhile: it stays shown.
                if (change == _visibilityChange && this != null)
                {
                    ApplyVisibility(false);
                }
            });
        }

        /// <summary>
        /// Turns the panel's clickable elements (and its CanvasGroup's interactable flag) on or off.
        /// </summary>
        public void EnableInteractables(bool enable)
        {
            _interactablesEnabled = enable;
            foreach (ClickableElement clickable in GetComponentsInChildren<ClickableElement>(true))
            {
                clickable.IsInteractable = enable;
            }

            ApplyVisibility(IsOpen);
        }

        protected virtual void WasOpened(bool isSilent)
        {
        }

        protected virtual void WasClosed(bool isSilent)
        {
        }

        private void ApplyVisibility(bool visible)
        {
            if (_canvasGroup == null)
            {
                return;
            }

            _canvasGroup.alpha = visible ? 1f : 0f;
            _canvasGroup.interactable = visible && _interactablesEnabled;
            _canvasGroup.blocksRaycasts = visible;
        }
    }
}
