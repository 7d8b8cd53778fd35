/*
 * Owns the player's input state: the active action map, cursor locking, the current control
 * scheme, and the binding overrides kept in PlayerPrefs. Other objects that need the character
 * controls off or the cursor free register as claimants. The controls come back on only when the
 * last disabling claimant leaves, and the cursor is locked again only when the last unlocking
 * claimant leaves. A scheme change updates the scheme, gamepad and cursor state, then publishes a
 * ControlsChangedEvent that reports whether the scheme differs from before. Label lookup for
 * shortcuts goes through ReadMetadata.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using GodspearP.UIElements;

using UnityEngine;
using UnityEngine.InputSystem;

using Bralezo.Scripts.Utils.ValueReferences;


namespace Bralezo.Scripts.Input
{
    /// <summary>
    /// The large negative order makes Awake run before the other scripts, so Active is set before
    /// they read it.
    /// </summary>
    [DefaultExecutionOrder(-20_000_000)]
    public class InputManager : MonoBehaviour
    {
        #region Fields
        
        [SerializeField] private PlayerInput _playerInput;
        [SerializeField] private InputActionAsset _inputActionAsset;
        [SerializeField] private InputControlMetadataSet _controlSchemeMetadata;
        [SerializeField] private string _characterControlsMapName = "Character Controls";
        [SerializeField] private string _uiMapName = "UI";

        #endregion

        #region Properties

        /// <summary>
        /// The value is always stored, but the map switch and the event happen only while
        /// PlayerInput and this component are active. A change made while they are inactive is not
        /// applied to the action map later.
        /// </summary>
        public bool IsCharacterControlsEnabled
        {
            get => this._isCharacterControlsEnabled;
            private set
            {
                if (this._isCharacterControlsEnabled == value)
                {
                    return;
                }

                this._isCharacterControlsEnabled = value;
                if (this._playerInput.enabled && this.isActiveAndEnabled)
                {
                    this._playerInput.SwitchCurrentActionMap(value ? this._characterControlsMapName : this._uiMapName);
                    this.CharacterControlsEnabledChanged?.Invoke(value);
                }
            }
        }
        public bool IsCursorLocked
        {
            get => this._isCursorLocked;
            set
            {
                if (this._isCursorLocked == value)
                {
                    return;
                }

                this._isCursorLocked = value;

                Cursor.lockState = value ? CursorLockMode.Locked : CursorLockMode.None;
                // The cursor is shown only when it is unlocked and the mouse is in use.
                Cursor.visible = !value && this.IsMouseControlled;
            }
        }
        public ValueReference<ControlScheme> CurrentControlScheme { get; } = new ValueReference<ControlScheme>();
        public bool IsMouseControlled => !this.IsGamepadControlled;
        public bool IsGamepadControlled { get; private set; }
        public InputControlMetadataSet ControlSchemeMetadata => this._controlSchemeMetadata;
        public static InputManager Active { get; private set; }
        public event Action<bool> CharacterControlsEnabledChanged;

        #endregion

        #region Fields

        private readonly ControlsChangedEvent _controlsChangedEvent = new();
        /// <summary>
        /// A claimant is added at most once; duplicate calls change nothing.
        /// </summary>
        private readonly List<GameObject> _characterControlsDisableClaimants = new List<GameObject>();
        private readonly List<GameObject> _unlockCursorClaimants = new List<GameObject>();
        private bool _isCharacterControlsEnabled;
        private bool _isCursorLocked;
        
        #endregion

        #region Methods

        private void Awake()
        {
            Active = this;
        }

        /// <summary>
        /// Subscribes first, loads saved overrides, then runs the scheme handler once so the scheme
        /// and cursor state are set before any change arrives.
        /// </summary>
        private void OnEnable()
        {
            this._playerInput.onControlsChanged += this.OnControlsChanged;
            LoadBindingOverrides();
            this.OnControlsChanged(this._playerInput);
        }

        private void OnDisable()
        {
            this._playerInput.onControlsChanged -= this.OnControlsChanged;
        }

        /// <summary>
        /// Applies the requested states directly and drops every claimant, so earlier claims no
        /// longer count.
        /// </summary>
        public void ResetState(bool characterControls, bool cursorLocked)
        {
            this.IsCharacterControlsEnabled = characterControls;
            this.IsCursorLocked = cursorLocked;

            this._characterControlsDisableClaimants.Clear();
            this._unlockCursorClaimants.Clear();
        }

        public void DisableCharacterControls(GameObject claimant)
        {
            if (!this._characterControlsDisableClaimants.Contains(claimant))
            {
                this._characterControlsDisableClaimants.Add(claimant);
                this.IsCharacterControlsEnabled = false;
            }
        }

        public bool HasOtherCharacterControlClaimants(GameObject claimant)
        {
            // Entries whose GameObject has been destroyed compare equal to null and are ignored.
            return this._characterControlsDisableClaimants.Exists(other => other != null && other != claimant);
        }

        /// <summary>
        /// Recomputes the state even when the caller held no claim, so any call with an empty list
        /// turns the controls back on.
        /// </summary>
        public void EnableCharacterControls(GameObject claimant)
        {
            if (this._characterControlsDisableClaimants.Contains(claimant))
            {
                this._characterControlsDisableClaimants.Remove(claimant);
            }

            this.IsCharacterControlsEnabled = this._characterControlsDisableClaimants.Count == 0;
        }

        public void UnlockCursor(GameObject claimant)
        {
            if (!this._unlockCursorClaimants.Contains(claimant))
            {
                this._unlockCursorClaimants.Add(claimant);
                this.IsCursorLocked = false;
            }
        }

        /// <summary>
        /// Callers that hold no claim are ignored. The cursor is locked again only when this call
        /// removes the last claimant.
        /// </summary>
        public void LockCursor(GameObject claimant)
        {
            if (this._unlockCursorClaimants.Contains(claimant))
            {
                this._unlockCursorClaimants.Remove(claimant);
                this.IsCursorLocked = this._unlockCursorClaimants.Count == 0;
            }
        }

        private void OnControlsChanged(PlayerInput playerInput)
        {
            var previousScheme = this.CurrentControlScheme.Value;
            // Any scheme name other than "Gamepad" maps to the default scheme.
            this.CurrentControlScheme.Set(playerInput.currentControlScheme == "Gamepad" ? ControlScheme.Gamepad : default(ControlScheme));
            
            this.IsGamepadControlled = (ControlScheme)this.CurrentControlScheme == ControlScheme.Gamepad;

            Cursor.visible = !this.IsCursorLocked && this.IsMouseControlled;
            
            // The second argument lets listeners ignore device events that leave the scheme
            // unchanged.
            this._controlsChangedEvent.Publish((ControlScheme)this.CurrentControlScheme, previousScheme != (ControlScheme)this.CurrentControlScheme);
        }

        /// <summary>
        /// Fills the metadata in place: first the effective path of the active binding, then the
        /// configured label and icon. An empty configured label falls back to the binding's display
        /// string, without interactions.
        /// </summary>
        public void ReadMetadata(InputActionConfig inputActionConfig, InputControlMetadata metadata)
        {
            metadata.Clear();
            if (inputActionConfig.InputActionRef == null)
            {
                return;
            }

            var inputAction = inputActionConfig.InputActionRef.action;
            var activeIndex = inputActionConfig.GetActiveBindingIndex();
            if (activeIndex < 0)
            {
                return;
            }
            
            var inputControl = inputAction.bindings[activeIndex].effectivePath;
            metadata.InputControl = inputControl;

            var data = this._controlSchemeMetadata.GetMetadata(inputControl);
            if (data != null)
            {
                metadata.Label = string.IsNullOrEmpty(data.Label) ? inputAction.GetBindingDisplayString(activeIndex, InputBinding.DisplayStringOptions.DontIncludeInteractions) : data.Label;
                metadata.Icon = data.Icon;
            }
            else
            {
                metadata.Label = inputAction.GetBindingDisplayString(activeIndex, InputBinding.DisplayStringOptions.DontIncludeInteractions);
            }
        }

        public void SaveBindingOverrides()
        {
            // Saves the overrides of the whole asset as JSON under one per-settings key;
            // LoadBindingOverrides reads the same key.
            var key = Scripts.GameSettings.LocalGameSettings.GetPlayerPrefsKey("InputBindingOverrides");
            var json = this._inputActionAsset.SaveBindingOverridesAsJson();
            PlayerPrefs.SetString(key, json);
        }

        private void LoadBindingOverrides()
        {
            var key = Scripts.GameSettings.LocalGameSettings.GetPlayerPrefsKey("InputBindingOverrides");
            this._inputActionAsset.LoadBindingOverridesFromJson(PlayerPrefs.GetString(key, string.Empty));
        }

        #endregion
    }
}
