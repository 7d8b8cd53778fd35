/*
 * Runs a paged guide book panel. It opens on an OpenGuideBookEvent, takes character controls and
 * the cursor from the input manager while open, and returns them on close or disable. Opening
 * resets to the first page, which appears once the page panel raises Appeared. A page turn runs
 * three phases that overlap: the outgoing page disappearing, the book flip animation, and the
 * incoming page appearing at the flip's reveal point. The buttons unlock only after all three
 * finish. Every open, close, disable and turn increments _transitionVersion, and each delayed
 * callback compares the version it captured, so work from an abandoned transition does nothing.
 */
using System;
using System.Collections.Generic;
using Bralezo.Scripts.Gameplay.GameEvents;
using Bralezo.Scripts.Utils;
using Bralezo.Scripts.Utils.UI;
using Bralezo.Scripts.Input;
using GodspearP.GTween;
using GodspearP.UIElements;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Bralezo.Scripts.Gameplay.UI
{
    /// <summary>Shows one page at a time. Previous/Next controls are hidden when unavailable.</summary>
    public class GuideBookPanel : BaseUIPanel
    {
        [SerializeField]
        [Tooltip(tooltip: "Pages in reading order. Assign child objects or prefab instances under Page Panel.")]
        private List<AppearableElement> _pages = new();

        [SerializeField]
        [Range(min: 0f, max: 1f)]
        [Tooltip(tooltip: "When the next page starts fading in during the flip: 0 = flip starts, 1 = flip finishes. Independent of frame count and FPS.")]
        private float _pageRevealTime = 0.85f;

        [SerializeField]
        private AppearableElement? _background;

        [SerializeField]
        private AppearableElement? _pagePanel;

        [SerializeField]
        private ClickableElement? _previousPageButton;

        [SerializeField]
        private ClickableElement? _nextPageButton;

        [SerializeField]
        private ClickableElement? _closeButton;

        [SerializeField]
        private GuideBookPageFlip? _pageFlip;

        [SerializeField]
        [Min(min: 0f)]
        [Tooltip(tooltip: "Seconds after the outgoing page starts fading out before the book starts flipping. Zero overlaps both starts.")]
        private float _flipStartDelay;

        [SerializeField]
        private InputActionReference? _previousPageInput;

        [SerializeField]
        private InputActionReference? _nextPageInput;

        /// <summary>
        /// Appearance components of the two page buttons, fetched once in Awake and driven by
        /// UpdateButton.
        /// </summary>
        private AppearableElement? _previousButtonAppearance;
        private AppearableElement? _nextButtonAppearance;
        /// <summary>
        /// Navigation components of the three buttons, refreshed after every button change. Null
        /// entries are tolerated.
        /// </summary>
        private SelectableMultiNavigation[]? _buttonNavigation;
        /// <summary>
        /// Input manager claimed on open. While it is non-null, character controls and the cursor
        /// still have to be given back.
        /// </summary>
        private InputManager? _claimedInput;
        /// <summary>
        /// True while the first page appears or a turn runs. It blocks TurnPage and keeps a focused
        /// page button visible.
        /// </summary>
        private bool _isTurningPage;
        /// <summary>
        /// Remembers whether the panel opened silently, so the first page appears with the same
        /// silence.
        /// </summary>
        private bool _silentOpen;
        /// <summary>
        /// Incremented by every open, close, disable and turn; callbacks that captured an older
        /// value return without acting.
        /// </summary>
        private int _transitionVersion;
        private InputAction? _previousPageAction;
        private InputAction? _nextPageAction;
        /// <summary>
        /// True only when this panel enabled the action itself, so unbinding disables only actions
        /// that were off before binding.
        /// </summary>
        private bool _enabledPreviousPageAction;
        private bool _enabledNextPageAction;
        /// <summary>
        /// Id of the delayed flip start; -1 means none is pending.
        /// </summary>
        private int _flipStartTweenId = -1;

        public int CurrentPageIndex { get; private set; }

        /// <summary>
        /// Requiring at least one page and no null entries lets WasOpened and TurnPage index and
        /// iterate _pages without null checks.
        /// </summary>
        protected override bool CanBeOpened => this._pages.Count > 0 && this._pages.TrueForAll(match: page => page != null);

        /// <summary>
        /// Caches button components, hooks the click and page-panel events, and hides every element
        /// silently so the book starts closed without animation.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            this._previousButtonAppearance = this._previousPageButton.GetComponent<AppearableElement>();
            this._nextButtonAppearance = this._nextPageButton.GetComponent<AppearableElement>();
            this._buttonNavigation = new[]
            {
                this._previousPageButton.GetComponent<SelectableMultiNavigation>(),
                this._nextPageButton.GetComponent<SelectableMultiNavigation>(),
                this._closeButton.GetComponent<SelectableMultiNavigation>(),
            };
            this._previousPageButton.Clicked += this.PreviousPage_Clicked;
            this._nextPageButton.Clicked += this.NextPage_Clicked;
            this._pagePanel.Appeared += this.PagePanel_Appeared;

            foreach (AppearableElement? page in this._pages)
            {
                page?.Disappear(isSilent: true);
            }

            this._previousButtonAppearance.Disappear(isSilent: true);
            this._nextButtonAppearance.Disappear(isSilent: true);
            this._closeButton.GetComponent<AppearableElement>().Disappear(isSilent: true);
            this._pagePanel.Disappear(isSilent: true);
            this._background.Disappear(isSilent: true);
        }

        private void OnEnable()
        {
            GameEvent.AddListener<OpenGuideBookEvent>(eventHandler: this.OnOpenGuideBook);
        }

        private void OnDisable()
        {
            GameEvent.RemoveListener<OpenGuideBookEvent>(eventHandler: this.OnOpenGuideBook);
            // The version is bumped before closing, so phase and reveal callbacks still in flight
            // return without touching pages or buttons.
            ++this._transitionVersion;
            this.Close(isSilent: true);
            this.CancelPendingFlip();
            this.UnbindPageInputs();
            this._pageFlip?.StopAndReset();
            // ReleaseInput clears _claimedInput, so calling it again after WasClosed has already
            // released does nothing.
            this.ReleaseInput();
        }

        private void OnDestroy()
        {
            this._previousPageButton.Clicked -= this.PreviousPage_Clicked;
            this._nextPageButton.Clicked -= this.NextPage_Clicked;
            this._pagePanel.Appeared -= this.PagePanel_Appeared;
        }

        private void OnOpenGuideBook(OpenGuideBookEvent gameEvent)
        {
            this.Open(isSilent: false);
        }

        protected override void WasOpened(bool isSilent)
        {
            base.WasOpened(isSilent: isSilent);
            // Invalidates callbacks from any transition that was running before this open.
            ++this._transitionVersion;
            this.CancelPendingFlip();
            this._silentOpen = isSilent;
            this._isTurningPage = false;
            this.CurrentPageIndex = 0;
            this._pageFlip?.StopAndReset();

            foreach (AppearableElement page in this._pages)
            {
                page.Disappear(isSilent: true);
            }

            // Pages and the page panel are hidden here; the first page is shown from
            // PagePanel_Appeared, not from this method.
            this._pagePanel.Disappear(isSilent: true);

            this._claimedInput = GameManager.Input;

            if (this._claimedInput != null)
            {
                this._claimedInput.DisableCharacterControls(claimant: this.gameObject);
                this._claimedInput.UnlockCursor(claimant: this.gameObject);
            }

            // Bound after _claimedInput is set, because ResolvePageInput looks for the PlayerInput
            // on that manager.
            this.BindPageInputs();
        }

        protected override void WasClosed(bool isSilent)
        {
            base.WasClosed(isSilent: isSilent);
            ++this._transitionVersion;
            this.CancelPendingFlip();
            this._isTurningPage = false;
            this.UnbindPageInputs();
            this._pageFlip?.StopAndReset();

            foreach (AppearableElement? page in this._pages)
            {
                page?.Disappear(isSilent: isSilent);
            }

            // RefreshButtons hides a page button whenever IsOpen is false.
            this.RefreshButtons(isSilent: isSilent);
            this.ReleaseInput();
        }

        private void ReleaseInput()
        {
            if (this._claimedInput == null)
            {
                return;
            }

            this._claimedInput.EnableCharacterControls(claimant: this.gameObject);
            this._claimedInput.LockCursor(claimant: this.gameObject);
            this._claimedInput = null;
        }

        private void PagePanel_Appeared(object? sender, EventArgs e)
        {
            // Appeared events that arrive while the panel is closed are ignored.
            if (this.IsOpen)
            {
                this.ShowCurrentPage();
            }
        }

        private void ShowCurrentPage()
        {
            int version = this._transitionVersion;
            // Marks a transition in progress so turns are blocked until the first page finishes
            // appearing. FinishTransition, with the captured version, clears the flag.
            this._isTurningPage = true;
            this.RefreshButtons(isSilent: this._silentOpen);
            this._pages[this.CurrentPageIndex].Appear(isSilent: this._silentOpen, onComplete: delegate { this.FinishTransition(version: version); });
        }

        private void PreviousPage_Clicked(object? sender, EventArgs e)
        {
            this.PreviousPage();
        }

        private void NextPage_Clicked(object? sender, EventArgs e)
        {
            this.NextPage();
        }

        public void PreviousPage()
        {
            this.TurnPage(index: this.CurrentPageIndex - 1);
        }

        public void NextPage()
        {
            this.TurnPage(index: this.CurrentPageIndex + 1);
        }

        private void TurnPage(int index)
        {
            if (!this.IsOpen || this._isTurningPage || index < 0 || index >= this._pages.Count)
            {
                return;
            }

            // The turn captures its own version; any later open, close or disable makes every
            // callback below a no-op.
            int version = ++this._transitionVersion;
            // A lower target index plays the flip backward; for example, going from page 2 to page
            // 1 sets reverse to true.
            bool reverse = index < this.CurrentPageIndex;
            this._isTurningPage = true;
            this.RefreshButtons();

            // Counts the outgoing fade, the flip and the incoming page's appearance;
            // FinishTransition runs after the third completes.
            int remainingPhases = 3;

            void PhaseCompleted()
            {
                // Stale phases stop counting, so remainingPhases never reaches zero for an
                // abandoned turn. WasOpened and WasClosed, which also bump the version, clear
                // _isTurningPage themselves.
                if (!this.IsOpen || version != this._transitionVersion)
                {
                    return;
                }

                if (--remainingPhases == 0)
                {
                    this.FinishTransition(version: version);
                }
            }

            this._pages[this.CurrentPageIndex].Disappear(isSilent: false, onComplete: PhaseCompleted);

            void StartFlip()
            {
                // The pending id is cleared first, because the delayed call has already fired or
                // was never scheduled.
                this._flipStartTweenId = -1;

                if (!this.IsOpen || version != this._transitionVersion)
                {
                    return;
                }

                if (this._pageFlip != null)
                {
                    // The flip's completion is one phase, and its reveal point starts the incoming
                    // page, whose appearance is another.
                    this._pageFlip.Play(reverse: reverse, onComplete: PhaseCompleted,
                                        revealTime: this._pageRevealTime,
                                        onReveal: delegate { this.RevealPage(index: index, version: version, onComplete: PhaseCompleted); });
                }
                else
                {
                    // Without a flip component, the new page appears at once and the flip phase is
                    // counted as done immediately.
                    this.RevealPage(index: index, version: version, onComplete: PhaseCompleted);
                    PhaseCompleted();
                }
            }

            // A delay of 0 starts the flip in the same call as the outgoing fade.
            if (this._flipStartDelay <= 0f)
            {
                StartFlip();
            }
            else
            {
                // Unscaled time lets the delayed start fire even when the time scale is 0.
                this._flipStartTweenId = LeanTween.delayedCall(this.gameObject, this._flipStartDelay, StartFlip)
                                                 .setIgnoreTimeScale(true).id;
            }
        }

        private void RevealPage(int index, int version, Action onComplete)
        {
            // A stale reveal returns without calling onComplete; the matching phase check would
            // discard it anyway.
            if (!this.IsOpen || version != this._transitionVersion)
            {
                return;
            }

            // The current page changes at the reveal point, not at the start of the turn, so the
            // button states update mid-flip.
            this.CurrentPageIndex = index;
            this.RefreshButtons();
            this._pages[index].Appear(isSilent: false, onComplete: onComplete);
        }

        private void CancelPendingFlip()
        {
            if (this._flipStartTweenId < 0)
            {
                return;
            }

            LeanTween.cancel(this._flipStartTweenId);
            this._flipStartTweenId = -1;
        }

        private void BindPageInputs()
        {
            this._previousPageAction = this.ResolvePageInput(reference: this._previousPageInput);
            this._nextPageAction = this.ResolvePageInput(reference: this._nextPageInput);

            if (this._previousPageAction != null)
            {
                this._previousPageAction.performed += this.PreviousPage_Performed;
                // Records whether the action was disabled before this call, which decides whether
                // UnbindPageInputs disables it again.
                this._enabledPreviousPageAction = !this._previousPageAction.enabled;
                this._previousPageAction.Enable();
            }

            if (this._nextPageAction != null)
            {
                this._nextPageAction.performed += this.NextPage_Performed;
                this._enabledNextPageAction = !this._nextPageAction.enabled;
                this._nextPageAction.Enable();
            }
        }

        private InputAction? ResolvePageInput(InputActionReference? reference)
        {
            if (reference == null || reference.action == null)
            {
                return null;
            }

            // Uses the PlayerInput on the claimed manager, if there is one, to look up an action
            // with the same id.
            PlayerInput? playerInput = this._claimedInput != null ? this._claimedInput.GetComponent<PlayerInput>() : null;

            // Prefers the action with the referenced id in that PlayerInput's action set, so the
            // handler listens where that component runs its actions. Otherwise it uses the
            // referenced action directly.
            return playerInput != null && playerInput.actions != null
                       ? playerInput.actions.FindAction(reference.action.id.ToString()) ?? reference.action
                       : reference.action;
        }

        private void UnbindPageInputs()
        {
            if (this._previousPageAction != null)
            {
                this._previousPageAction.performed -= this.PreviousPage_Performed;

                if (this._enabledPreviousPageAction)
                {
                    this._previousPageAction.Disable();
                }

                this._previousPageAction = null;
            }

            if (this._nextPageAction != null)
            {
                this._nextPageAction.performed -= this.NextPage_Performed;

                if (this._enabledNextPageAction)
                {
                    this._nextPageAction.Disable();
                }

                this._nextPageAction = null;
            }
        }

        private bool HasPageInputFocus()
        {
            GameObject? selectedObject =
                EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;

            // Page input counts only while the panel is open and either nothing is selected or the
            // selection lies inside this panel.
            return this.IsOpen && (selectedObject == null || selectedObject.transform.IsChildOf(this.transform));
        }

        private void PreviousPage_Performed(InputAction.CallbackContext context)
        {
            if (this.HasPageInputFocus())
            {
                this.PreviousPage();
            }
        }

        private void NextPage_Performed(InputAction.CallbackContext context)
        {
            if (this.HasPageInputFocus())
            {
                this.NextPage();
            }
        }

        private void FinishTransition(int version)
        {
            // Ignores completions from an abandoned transition or from a panel that has closed.
            if (!this.IsOpen || version != this._transitionVersion)
            {
                return;
            }

            this._isTurningPage = false;
            this.RefreshButtons();
        }

        private void RefreshButtons(bool isSilent = false)
        {
            // Previous is shown past the first page and Next before the last; with a single page,
            // neither is shown.
            this.UpdateButton(button: this._previousPageButton, appearance: this._previousButtonAppearance, visible: this.IsOpen && this.CurrentPageIndex > 0, isSilent: isSilent);
            this.UpdateButton(button: this._nextPageButton, appearance: this._nextButtonAppearance, visible: this.IsOpen && this.CurrentPageIndex < this._pages.Count - 1, isSilent: isSilent);

            foreach (SelectableMultiNavigation navigation in this._buttonNavigation)
            {
                if (navigation != null && navigation.isActiveAndEnabled)
                {
                    navigation.RefreshNavigation();
                }
            }
        }

        private void UpdateButton(ClickableElement button, AppearableElement appearance, bool visible, bool isSilent)
        {
            Selectable? selectable = button.GetComponentInChildren<Selectable>(includeInactive: true);
            EventSystem? eventSystem = EventSystem.current;
            var selectableIsFocused = selectable != null && eventSystem != null && eventSystem.currentSelectedGameObject == selectable.gameObject;
            // While a page turns, a focused button stays visible and interactable, so focus is not
            // lost in the middle of the turn.
            visible |= this.IsOpen && this._isTurningPage && selectableIsFocused;

            if (visible)
            {
                appearance.Appear(isSilent: isSilent);
            }
            else
            {
                appearance.Disappear(isSilent: isSilent);
            }

            button.IsInteractable = visible;

            if (selectable != null)
            {
                selectable.interactable = visible;

                // When the focused button hides, focus moves to the other page button if it is
                // active and interactable, and otherwise to the close button. For example, on
                // reaching the last page with Next focused, focus moves to Previous.
                if (!visible && selectableIsFocused)
                {
                    Selectable? other = (button == this._previousPageButton ? this._nextPageButton : this._previousPageButton)
                                       .GetComponentInChildren<Selectable>(includeInactive: true);
                    Selectable? close = this._closeButton.GetComponentInChildren<Selectable>(includeInactive: true);
                    Selectable? fallback = other != null && other.isActiveAndEnabled && other.IsInteractable() ? other : close;
                    // If the panel has closed, the selection is cleared instead of moved.
                    eventSystem.SetSelectedGameObject(this.IsOpen && fallback != null ? fallback.gameObject : null);
                }
            }
        }
    }
}
