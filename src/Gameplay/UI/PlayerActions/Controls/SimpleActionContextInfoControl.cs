/*
 * Shows the shortcut for one configured input action. Each frame it sets the state to Active while
 * the action is busy and to Impossible otherwise. The shortcut label is read on enable and again
 * on controls-changed events, and the background is shown only when that label is non-empty.
 */
using Bralezo.Scripts.Gameplay.GameEvents;
using Bralezo.Scripts.Input;
using Bralezo.Scripts.Theme;
using Bralezo.Scripts.Utils.Extensions;
using TMPro;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.UI.PlayerActions.Controls
{
    [RequireComponent(typeof(UiStateHandler))]
    public class SimpleActionContextInfoControl : MonoBehaviour
    {
        [SerializeField] private InputActionConfig _actionConfig;
        [SerializeField] private TextMeshProUGUI _shortcutText;
        [SerializeField] private GameObject _background;

        private readonly InputControlMetadata _controlMetadata = new();
        private UiStateHandler _stateHandler;

        private void Awake()
        {
            // RequireComponent guarantees the handler is present on this object.
            _stateHandler = GetComponent<UiStateHandler>();
        }

        private void OnEnable()
        {
            SetContextInfo();
            GameEvent.AddListener<ControlsChangedEvent>(OnControlSchemeChanged);
        }

        private void OnDisable()
        {
            GameEvent.RemoveListener<ControlsChangedEvent>(OnControlSchemeChanged);
        }

        private void OnControlSchemeChanged(ControlsChangedEvent controlsChanged)
        {
            UpdateShortcut(_actionConfig);
        }

        private void OnDestroy()
        {
        }

        private void SetContextInfo()
        {
            // With no action configured, the object turns itself off during OnEnable, so Update
            // never runs for it.
            if (_actionConfig == null)
            {
                gameObject.SetActive(false);
                return;
            }

            UpdateShortcut(_actionConfig);
            gameObject.SetActive(true);
        }

        private void UpdateShortcut(InputActionConfig inputActionConfig)
        {
            InputManager.Active.ReadMetadata(inputActionConfig, _controlMetadata);
            _shortcutText.text = _controlMetadata.Label;
            // The background shows only when there is a shortcut label to frame.
            _background.SetActive(!_controlMetadata.Label.IsNullOrEmpty());
        }

        private void Update()
        {
            _stateHandler.ApplyState(_actionConfig.IsActionBusy ? PlayerActionContextInfoStyle.Active : PlayerActionContextInfoStyle.Impossible);
        }
    }
}
