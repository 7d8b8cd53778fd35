/*
 * Lets the player rebind controls for the current control scheme. When the panel opens, it builds
 * one row per configured action whose binding allows rebinding. A click on a row's rebind button
 * starts an interactive rebind; the action asset is disabled while it runs. When the rebind ends,
 * the asset is enabled again, every row is refreshed, and on completion the overrides are saved.
 * Rows are refreshed again when the control scheme changes, and each refresh rebuilds the up/down
 * navigation chain for gamepad use.
 */
using System.Collections.Generic;
using System.Linq;

using Bralezo.Scripts.Gameplay;

using GodspearP.GTween;
using GodspearP.UIElements;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Bralezo.Scripts.Input.ControlRebinding.UI
{
    public class ControlRebindingPanel : BaseUIPanel
    {
        #region Fields

        [SerializeField] private InputActionAsset _inputActionAsset;
        [SerializeField] private ControlRebindingList _controlRebindingList;
        [SerializeField] private ControlRebindButton _rebindButtonTemplate;
        [SerializeField] private ClickableElement _restoreDefaultsButton;
        [SerializeField] private ControlRebindingOverlay _overlay;

        /// <summary>
        /// Not read or written by the methods here.
        /// </summary>
        private readonly List<int> _tweenIDs = new();
        private Scripts.Utils.ControlList<ControlRebindButton> _rebindButtons;
        private InputActionAsset _actionAsset;

        #endregion

        #region Methods

        private void OnEnable()
        {
            // The list is created once, on the first enable, so click handlers are attached to
            // each button only through this setup callback and are not added again on later
            // enables.
            if (this._rebindButtons == null)
            {
                this._rebindButtons = new Scripts.Utils.ControlList<ControlRebindButton>(
                    this._rebindButtonTemplate,
                    button =>
                    {
                        // The first callback ties each button's clicks to this panel. The second
                        // cancels the button's pending tweens and hides it.
                        button.RebindButton.Clicked += (o, s) => this.StartRebind(button);    
                        button.ResetButton.Clicked += (o, s) => this.ResetBindingOverride(button);
                    },
                    button =>
                    {
                        LeanTween.cancel(button.gameObject);
                        button.GetComponent<AppearableElement>().Disappear();
                    }
                );
            }

            // Subscribed here and removed in OnDisable, so enabling the panel again does not add a
            // second handler.
            this._restoreDefaultsButton.Clicked += this.OnRestoreDefaults;
        }

        private void OnDisable()
        {
            this._restoreDefaultsButton.Clicked -= this.OnRestoreDefaults;
        }

        /// <summary>
        /// Clears the overrides of every binding in the asset, saves that state, and replays the
        /// full entrance animation.
        /// </summary>
        private void OnRestoreDefaults(object sender, System.EventArgs e)
        {
            this._inputActionAsset.RemoveAllBindingOverrides();

            GameManager.Input.SaveBindingOverrides();
            this.RefreshButtons(true);
        }

        private void StartRebind(ControlRebindButton button)
        {
            this._overlay.Show(button.InputAction);
            var inputAction = button.InputAction.InputActionRef;
            // Disables the whole asset so the key being captured does not also fire gameplay or UI
            // actions; both the complete and the cancel handler enable it again.
            this._inputActionAsset.Disable();
            
            // Start on gamepad and Escape on keyboard cancel the rebind instead of being captured
            // as the new binding.
            inputAction.action.PerformInteractiveRebinding()
                .WithTargetBinding(button.InputAction.GetActiveBindingIndex())
                .WithCancelingThrough(GameManager.Input.IsGamepadControlled ? "<Gamepad>/start" : "<Keyboard>/escape")
                .OnComplete(this.OnRebindCompleted)
                .OnCancel(this.OnRebindCancelled)
                .Start();
        }

        /// <summary>
        /// Removes the override on the binding of the current scheme only. Overrides for other
        /// schemes are kept.
        /// </summary>
        private void ResetBindingOverride(ControlRebindButton button)
        {
            button.InputAction.InputActionRef.action.RemoveBindingOverride(button.InputAction.GetActiveBindingIndex());
            this.RefreshButtons(false);
        }
        
        private void OnRebindCompleted(InputActionRebindingExtensions.RebindingOperation rebindCompleted)
        {
            this._overlay.Hide();
            this._inputActionAsset.Enable();
            
            this.RefreshButtons(false);

            // Dispose is called after the refresh. The operation is not used again once this
            // handler has run.
            rebindCompleted.Dispose();
            // Only a completed rebind is saved; a cancelled rebind changes nothing that needs
            // saving.
            GameManager.Input.SaveBindingOverrides();
        }

        private void OnRebindCancelled(InputActionRebindingExtensions.RebindingOperation rebindCancelled)
        {
            this._overlay.Hide();
            this._inputActionAsset.Enable();
            
            this.RefreshButtons(false);
            rebindCancelled.Dispose();
        }

        /// <summary>
        /// Starts listening for scheme changes only while the panel is open; WasClosed removes the
        /// listener again.
        /// </summary>
        protected override void WasOpened(bool isSilent)
        {
            this._overlay.Hide();
            this.RefreshButtons(true);
            Scripts.Gameplay.GameEvents.GameEvent.AddListener<ControlsChangedEvent>(this.OnControlsChanged);

            // Selects the first row for gamepad navigation, or clears the selection when no action
            // can be rebound.
            EventSystem.current.SetSelectedGameObject(this._rebindButtons.Controls.FirstOrDefault()?.gameObject);
        }

        protected override void WasClosed(bool isSilent)
        {
            Scripts.Gameplay.GameEvents.GameEvent.RemoveListener<ControlsChangedEvent>(this.OnControlsChanged);
            this._rebindButtons.Reset();
        }

        /// <summary>
        /// Ignores control changes that keep the same scheme, because the rows show only the
        /// bindings of the active scheme.
        /// </summary>
        private void OnControlsChanged(ControlsChangedEvent controlsChanged)
        {
            if (!controlsChanged.IsControlSchemeChanged)
            {
                return;
            }
            
            this.RefreshButtons(appear: true);
        }

        /// <summary>
        /// Fills the rows in list order and staggers their animations. In appear mode every row
        /// adds 0.05 s. In update mode only modified rows add delay: if rows A, B and C were
        /// modified, unchanged and modified, A animates at 0, B does not move, and C animates at
        /// 0.05.
        /// </summary>
        private void RefreshButtons(bool appear)
        {
            // The chain starts from the template, so the first row's rebind button gets the
            // template's rebind button as its up target.
            var lastButton = this._rebindButtonTemplate;
            var appearDelay = 0f;
            // Rows are taken with Get inside the update scope of the list.
            using (this._rebindButtons.UpdateScope)
            {
                foreach (var inputAction in this._controlRebindingList.InputActions)
                {
                    this.ReadBindingStatus(inputAction, out var supportsRebinding, out var hasOverrides, out var hasConflicts);
                    if (!supportsRebinding)
                    {
                        continue;
                    }
                    
                    var button = this._rebindButtons.Get();
                    button.SetContent(inputAction, hasOverrides, hasConflicts);

                    if (appear)
                    {
                        button.Appear(appearDelay);
                        appearDelay += 0.05f;
                    }
                    else
                    {
                        button.ShowUpdate(appearDelay, animate: button.WasModified);
                        appearDelay += button.WasModified ? 0.05f : 0;
                    }

                    // Rebind buttons link to each other in both directions. A reset button links
                    // down only, to the next rebind button, so moving up never lands on a reset
                    // button.
                    this.SetDownNavigation(lastButton.RebindButton.GetComponent<Selectable>(), button.RebindButton.GetComponent<Selectable>(), twoWay: true);
                    this.SetDownNavigation(lastButton.ResetButton.GetComponent<Selectable>(), button.RebindButton.GetComponent<Selectable>(), twoWay: false);
                    
                    lastButton = button;
                }
            }

            if (lastButton != null)
            {
                // Links the last row to the restore defaults button, in both directions.
                SetDownNavigation(lastButton.RebindButton.GetComponent<Selectable>(), _restoreDefaultsButton.GetComponent<Selectable>(), twoWay: true);
                SetDownNavigation(lastButton.ResetButton.GetComponent<Selectable>(), _restoreDefaultsButton.GetComponent<Button>(), twoWay: true);
            }
        }

        /// <summary>
        /// Sets the down target of from and, when twoWay is set, the up target of to. The
        /// navigation struct is copied, edited and assigned back, because changing the copy alone
        /// has no effect on the Selectable.
        /// </summary>
        private void SetDownNavigation(Selectable from, Selectable to, bool twoWay)
        {
            var navigation = from.navigation;
            navigation.selectOnDown = to;
            from.navigation = navigation;

            if (twoWay && to != null)
            {
                navigation = to.navigation;
                navigation.selectOnUp = from;
                to.navigation = navigation;
            }
        }

        /// <summary>
        /// All three outputs stay false when the config has no binding for the current scheme, and
        /// RefreshButtons then skips that action.
        /// </summary>
        private void ReadBindingStatus(InputActionConfig inputAction, out bool supportsRebinding, out bool hasOverrides, out bool hasConflicts)
        {
            hasOverrides = false;
            hasConflicts = false;
            supportsRebinding = false;

            var binding = inputAction.GetBindingInfo((ControlScheme)GameManager.Input.CurrentControlScheme);
            if (binding != null)
            {
                supportsRebinding = binding.AllowRebinding;

                var bindingIndex = inputAction.GetBindingIndex(binding);
                // Reads the override flag from the runtime binding that the config's scheme entry
                // maps to.
                hasOverrides = inputAction.InputActionRef.action.bindings[bindingIndex].hasOverrides;
                hasConflicts = this.HasBindingConflicts(inputAction, binding);
            }
        }

        /// <summary>
        /// Reports a conflict when any other listed action's active binding resolves to exactly the
        /// same effective path, overrides included. Other actions with no binding for the current
        /// scheme (index -1) are skipped.
        /// </summary>
        private bool HasBindingConflicts(InputActionConfig inputAction, InputActionConfig.InputActionBinding binding)
        {
            var bindingIndex = inputAction.GetBindingIndex(binding);
            var assignedPath = inputAction.InputActionRef.action.bindings[bindingIndex].effectivePath;

            foreach (var otherAction in this._controlRebindingList.InputActions)
            {
                if (otherAction == inputAction)
                {
                    continue;
                }

                var action = otherAction.InputActionRef.action;
                var index = otherAction.GetActiveBindingIndex();
                if (index < 0)
                {
                    continue;
                }
                
                if (action.bindings[index].effectivePath == assignedPath)
                {
                    return true;
                }
            }

            return false;
        }

        #endregion
    }
}
