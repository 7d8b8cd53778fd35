/*
 * Switches off activate-on-select for the listed input fields while the gamepad scheme is current,
 * and switches it back on for any other scheme.
 */
using Bralezo.Scripts.Input;
using TMPro;
using UnityEngine;

namespace Bralezo.Scripts.Menus.MainMenu
{
    public class GamepadInputBehaviour : MonoBehaviour
    {
        [SerializeField] private TMP_InputField[] _inputFields;

        private void OnEnable()
        {
            // Subscribed on enable and removed on disable, so only enabled instances react to
            // scheme changes.
            InputManager.Active.CurrentControlScheme.Subscribe(OnControlSchemeChanged, true);
        }

        private void OnDisable()
        {
            InputManager.Active.CurrentControlScheme.Unsubscribe(OnControlSchemeChanged);
        }

        private void OnControlSchemeChanged(ControlScheme controlScheme)
        {
            if (controlScheme == ControlScheme.Gamepad)
            {
                foreach (var inputField in _inputFields)
                {
                    inputField.shouldActivateOnSelect = false;
                }
            }
            else
            {
                foreach (var inputField in _inputFields)
                {
                    inputField.shouldActivateOnSelect = true;
                }
            }
        }
    }
}
