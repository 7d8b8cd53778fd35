/*
 * Holds the ordered list of input action configs that the rebinding panel shows as rows and checks
 * against each other for conflicting bindings.
 */
using System.Collections.Generic;

using UnityEngine;


namespace Bralezo.Scripts.Input.ControlRebinding
{
    [CreateAssetMenu(menuName = "Bralezo/Configuration/Control Rebinding List")]
    public class ControlRebindingList : ScriptableObject
    {
        #region Fields
        
        [SerializeField] private List<InputActionConfig> _inputActions;

        #endregion
        
        #region Properties

        public List<InputActionConfig> InputActions => this._inputActions;

        #endregion        
    }
}
