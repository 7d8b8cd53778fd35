/*
 * Shows a copy button or a gamepad hint for the room code to match the active control scheme, and
 * toggles the room code's visibility when the display action is performed. Listeners and the
 * action are set up in OnEnable and removed in OnDisable, so the action only works while this
 * object is active.
 */
using Bralezo.Scripts.Gameplay;
using Bralezo.Scripts.Gameplay.GameEvents;
using Bralezo.Scripts.Input;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Bralezo.Scripts.Menus.PauseMenu
{
    public class GamepadRoomCodeElement : MonoBehaviour
    {
        [SerializeField]
        private RoomCodeElement _roomCodeElement;

        [SerializeField]
        private InputActionReference _displayInputAction;

        [SerializeField]
        private GameObject _copyButton;

        [SerializeField]
        private GameObject _gamepadHint;

        private void OnEnable()
        {
            _displayInputAction.action.performed += ShowRoomCode;
            _displayInputAction.action.Enable();
            GameEvent.AddListener<ControlsChangedEvent>(OnControlSchemeChanged);
            // Called once with no event so both objects match the current scheme immediately; the
            // null default parameter allows this.
            OnControlSchemeChanged();
        }

        private void OnDisable()
        {
            GameEvent.RemoveListener<ControlsChangedEvent>(OnControlSchemeChanged);
            _displayInputAction.action.performed -= ShowRoomCode;
            _displayInputAction.action.Disable();
        }

        private void OnControlSchemeChanged(ControlsChangedEvent controlsChanged = null)
        {
            _copyButton.SetActive(GameManager.Input.IsMouseControlled);
            _gamepadHint.SetActive(GameManager.Input.IsGamepadControlled);
        }

        private void ShowRoomCode(InputAction.CallbackContext obj)
        {
            _roomCodeElement.ToggleVisible();
        }
    }
}
