/*
 * Connects an action from the input action asset to per-scheme binding settings. It tells whether
 * that binding may be rebound, and maps the config's logical binding index to the runtime index in
 * the action's binding array. It also tracks a held-or-toggled busy state for the action.
 */
using System;
using System.Linq;

using UnityEngine;
using UnityEngine.Experimental.Rendering;
using UnityEngine.InputSystem;


namespace Bralezo.Scripts.Input
{
    [CreateAssetMenu(menuName = "Bralezo/Configuration/Input Action Config")]
    public class InputActionConfig : ScriptableObject
    {
        [Serializable]
        public class InputActionBinding
        {
            public ControlScheme ControlScheme;
            public bool AllowRebinding;
            public int BindingIndex;
            public bool IsCompositeBinding;
            public int CompositeIndex;
        }

        #region Fields

        public string Label;
        public InputActionReference InputActionRef;
        public bool IsToggleButton;
        [Space]
        [SerializeField] private InputActionBinding[] _bindingInfo;

        #endregion

        #region Properties

        /// <summary>
        /// A plain button is busy only while it is pressed. A toggle button flips its state on each
        /// press, and the getter must see a release before the next flip: press, hold and release
        /// give true, and the next press gives false. The getter itself changes this state, so the
        /// result depends on it being read while the press and the release happen.
        /// </summary>
        public bool IsActionBusy
        {
            get
            {
                if (!this.IsToggleButton)
                {
                    return this.InputActionRef.action.IsPressed();
                }

                if (!this.AllowToggleSwitch)
                {
                    if (!this.InputActionRef.action.IsPressed())
                    {
                        this.AllowToggleSwitch = true;
                    }
                }
                else if (this.RuntimeBusy && this.InputActionRef.action.IsPressed())
                {
                    this.RuntimeBusy = false;
                    this.AllowToggleSwitch = false;
                }
                else if (!this.RuntimeBusy && this.InputActionRef.action.IsPressed())
                {
                    this.RuntimeBusy = true;
                    this.AllowToggleSwitch = false;
                }

                return this.RuntimeBusy;
            }
        }

        private bool AllowToggleSwitch { get; set; }
        private bool RuntimeBusy { get; set; }
        public int NetworkButtonId = -1;

        #endregion

        #region Methods

        /// <summary>
        /// Sets the toggle state to not busy, with the next press allowed to switch it.
        /// </summary>
        public void ResetRuntimeStatus()
        {
            this.AllowToggleSwitch = true;
            this.RuntimeBusy = false;
        }

        /// <summary>
        /// Depends on InputManager.Active having been set; returns -1 when this config has no entry
        /// for the current scheme.
        /// </summary>
        public int GetActiveBindingIndex()
        {
            var bindingInfo = this.GetBindingInfo((ControlScheme)InputManager.Active.CurrentControlScheme);
            return this.GetBindingIndex(bindingInfo);
        }

        /// <summary>
        /// If several entries share a scheme, the first one wins; if none match, it returns null.
        /// </summary>
        public InputActionBinding GetBindingInfo(ControlScheme controlScheme)
        {
            return this._bindingInfo.FirstOrDefault(bi => bi.ControlScheme == controlScheme);
        }

        /// <summary>
        /// Returns -1 for a null binding, a missing reference, or an index the walk never reaches.
        /// </summary>
        public int GetBindingIndex(InputActionBinding binding)
        {
            if (binding == null || this.InputActionRef == null)
            {
                return -1;
            }

            var inputAction = this.InputActionRef.action;

            // The search counts only entries not flagged as composite parts. With the bindings
            // [head, part, part, key] and BindingIndex 1, the head counts as 0 and the key as 1,
            // so 3 is returned.
            if (!binding.IsCompositeBinding)
            {
                var bindingIndex = 0;
                var limit = inputAction.bindings.Count;
                for (var i = 0; i < limit; i++)
                {
                    if (!inputAction.bindings[i].isPartOfComposite)
                    {
                        if (bindingIndex == binding.BindingIndex)
                        {
                            return i;
                        }

                        bindingIndex++;
                    }
                }
            }
            else
            {
                var compositeIndex = 0;
                var compositeBindingIndex = 0;
                var limit = inputAction.bindings.Count;                
                for (var i = 0; i < limit; i++)
                {
                    // The counting starts once the walk has passed CompositeIndex + 1 entries that
                    // are not parts. With CompositeIndex 0, BindingIndex 1 and the bindings [head,
                    // part, part], i = 1 counts 0 and i = 2 matches, so 2 is returned.
                    if (compositeIndex > binding.CompositeIndex)
                    {
                        if (compositeBindingIndex == binding.BindingIndex)
                        {
                            return i;
                        }

                        compositeBindingIndex++;
                    }

                    if (!inputAction.bindings[i].isPartOfComposite)
                    {
                        compositeIndex++;
                    }
                }
            }

            return -1;
        }

        #endregion
    }
}
