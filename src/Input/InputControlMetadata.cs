/*
 * Maps input control paths to optional display labels and icons. InputManager looks up the
 * effective path of a binding here to build the text and icon shown for a shortcut.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Layouts;


namespace Bralezo.Scripts.Input
{
    [CreateAssetMenu(menuName = "Bralezo/Configuration/Input Control Metadata")]
    public class InputControlMetadataSet : ScriptableObject
    {
        #region Fields

        [SerializeField] private List<InputControlMetadata> _controls;

        #endregion

        #region Methods

        /// <summary>
        /// Matches on the exact path string and returns null when no entry has it.
        /// </summary>
        public InputControlMetadata GetMetadata(string inputControl)
        {
            return this._controls.FirstOrDefault(ctrl => ctrl.InputControl == inputControl);
        }

        #endregion
    }

    /// <summary>
    /// Serves both as a configured entry in the set and as the reusable output that ReadMetadata
    /// fills.
    /// </summary>
    [System.Serializable]
    public class InputControlMetadata
    {
        #region Fields

        [InputControl] public string InputControl;
        [Tooltip("Leave empty to use default label.")]
        public string Label;
        public Sprite Icon;

        #endregion

        #region Properties

        public bool HasIcon => this.Icon != null;

        #endregion

        #region Methods       
        
        /// <summary>
        /// Called by ReadMetadata first, so an early return there leaves nothing from an earlier
        /// lookup.
        /// </summary>
        public void Clear()
        {
            this.InputControl = null;
            this.Label = null;
            this.Icon = null;
        }

        #endregion
    }
}
