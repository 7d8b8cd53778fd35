/*
 * Pause menu panel toggled by an input action. Opening it opens the nested UiPanelStackManager,
 * disables character controls, unlocks the cursor and shows the invite button only with Steam
 * integration and a lobby. Closing it reverses these and clears both the UI selection and every
 * child NavigationPanel's remembered selection. When the nested stack empties, for example by
 * backing out of its last panel, the pause menu closes itself.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;
using GodspearP.UIElements;
using Bralezo.Scripts.Gameplay;
using Bralezo.Scripts.Menus.Panels;
using Bralezo.Scripts.SteamIntegration;
using Bralezo.Scripts.Utils;
using Bralezo.Scripts.Utils.UI;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;

namespace Bralezo.Scripts.Menus.PauseMenu
{
    public class PauseMenuPanel : BaseUIPanel
    {
        [SerializeField]
        private InputActionReference _pauseMenuOpenInput;

        [SerializeField]
        private UiPanelStackManager _pauseMenuStack;
        
        [SerializeField]
        private GameObject _inviteFriendsButton;

        private void OnEnable()
        {
            _pauseMenuOpenInput.action.Enable();
            _pauseMenuOpenInput.action.performed += PauseAction_Performed;
            GameManager.Input.CharacterControlsEnabledChanged += Input_CharacterControlsEnabledChanged;
            _pauseMenuStack.PanelStackEmpty += PauseMenuStack_PanelStackEmpty;
        }

        private void OnDisable()
        {
            _pauseMenuOpenInput.action.performed -= PauseAction_Performed;
            _pauseMenuOpenInput.action.Disable();
            _pauseMenuStack.PanelStackEmpty -= PauseMenuStack_PanelStackEmpty;
            // Skips unsubscribing from GameManager.Input when no GameManager instance exists; the
            // other handlers are already removed above.
            if (SingletonMonoBehaviour<GameManager>.Instance == null) return;

            GameManager.Input.CharacterControlsEnabledChanged -= Input_CharacterControlsEnabledChanged;
        }

        private void Input_CharacterControlsEnabledChanged(bool obj)
        {
            // The new state is ignored: any change to character controls, on or off, re-enables
            // the pause action.
            _pauseMenuOpenInput.action.Enable();
        }

        private void PauseAction_Performed(InputAction.CallbackContext context)
        {
            TogglePauseMenu();
        }

        private void TogglePauseMenu()
        {
            if (IsOpen)
            {
                Close();
            }
            else
            {
                Open();
            }
        }

        protected override void WasOpened(bool isSilent)
        {
            base.WasOpened(isSilent);
            _pauseMenuStack.OpenPanelStack(isSilent);
            GameManager.Input.DisableCharacterControls(gameObject);
            GameManager.Input.UnlockCursor(gameObject);
            bool showInviteButton = BuildSettings.Current.UseSteamIntegration &&
                                    SteamMultiplayerService.Instance.HasLobby;
            _inviteFriendsButton.SetActive(showInviteButton);
        }

        protected override void WasClosed(bool isSilent)
        {
            base.WasClosed(isSilent);
            // Emptying the stack raises PanelStackEmpty, which calls Close on this panel again
            // while it is already closing.
            _pauseMenuStack.ClosePanelStack(isSilent);
            GameManager.Input.EnableCharacterControls(gameObject);
            GameManager.Input.LockCursor(gameObject);
            // Clearing these makes the next opening start without a stale selection.
            EventSystem.current.SetSelectedGameObject(null);
            foreach (NavigationPanel navigationPanel in GetComponentsInChildren<NavigationPanel>(true))
            {
                navigationPanel.ClearLastSelectedGameObject();
            }
        }

        private void PauseMenuStack_PanelStackEmpty()
        {
            Close();
        }
    }
}
