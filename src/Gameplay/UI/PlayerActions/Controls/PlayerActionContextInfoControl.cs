/*
 * Displays one player action's context info: state style, label, cooldown fill and the shortcut
 * bound to its input action. The shortcut text is read from the input manager only when the
 * attached action changes or a controls-changed event arrives.
 */
using Bralezo.Scripts.Gameplay.GameEvents;
using Bralezo.Scripts.Input;
using Bralezo.Scripts.Theme;
using Bralezo.Scripts.Utils.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Bralezo.Scripts.Gameplay.UI.PlayerActions.Controls
{
    public class PlayerActionContextInfoControl : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _actionNameText;
        [SerializeField] private TextMeshProUGUI _shortcutText;
        [SerializeField, Space] private UiStateHandler _stateHandler;
        [SerializeField] private Image _cooldownOverlay;

        /// <summary>
        /// Reused buffer that the input manager fills with the shortcut label.
        /// </summary>
        private readonly InputControlMetadata _controlMetadata = new();
        private InputActionConfig _attachedInputActionConfig;

        private void OnEnable()
        {
            GameEvent.AddListener<ControlsChangedEvent>(OnControlSchemeChanged);
        }

        private void OnDisable()
        {
            GameEvent.RemoveListener<ControlsChangedEvent>(OnControlSchemeChanged);
            // Clearing the attached action makes the next SetContextInfo after re-enabling read
            // the shortcut again.
            _attachedInputActionConfig = null;
        }

        private void OnControlSchemeChanged(ControlsChangedEvent controlsChanged)
        {
            UpdateShortcut(_attachedInputActionConfig);
        }

        public void SetContextInfo(PlayerActionContextInfo contextInfo)
        {
            // A null or Hidden entry hides the control.
            if (contextInfo == null || contextInfo.DisplayStyle == PlayerActionContextInfoStyle.Hidden)
            {
                gameObject.SetActive(false);
                return;
            }

            _stateHandler.ApplyState(contextInfo.DisplayStyle);
            _actionNameText.text = contextInfo.Label;

            // The list control calls this every frame, so the shortcut is read again only when the
            // action differs.
            if (contextInfo.InputActionConfig != _attachedInputActionConfig)
            {
                _attachedInputActionConfig = contextInfo.InputActionConfig;
                UpdateShortcut(contextInfo.InputActionConfig);
            }

            if (contextInfo.IsOnCooldown)
            {
                _cooldownOverlay.gameObject.SetActive(true);
                _cooldownOverlay.fillAmount = contextInfo.NormalizedCooldown;
            }
            else
            {
                _cooldownOverlay.gameObject.SetActive(false);
            }

            gameObject.SetActive(true);
        }

        private void UpdateShortcut(InputActionConfig inputActionConfig)
        {
            // With no action, the shortcut text keeps whatever it showed before.
            if (inputActionConfig == null)
            {
                return;
            }

            InputManager.Active.ReadMetadata(inputActionConfig, _controlMetadata);
            _shortcutText.text = _controlMetadata.Label;
        }
    }
}
