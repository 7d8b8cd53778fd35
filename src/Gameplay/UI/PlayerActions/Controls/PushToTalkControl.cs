/*
 * Shows the push-to-talk or push-to-mute hint for the local microphone. A subscription to the
 * microphone mode shows or hides the container and sets its label. The shortcut text is refreshed
 * on mode changes and on controls-changed events. While the container is active, LateUpdate
 * applies a state chosen from the mode and whether the microphone is transmitting.
 */
using Bralezo.Scripts.Gameplay.GameEvents;
using Bralezo.Scripts.Gameplay.LocalPlayer;
using Bralezo.Scripts.GameSettings;
using Bralezo.Scripts.Input;
using Bralezo.Scripts.Theme;
using TMPro;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.UI.PlayerActions.Controls
{
    public class PushToTalkControl : MonoBehaviour
    {
        [SerializeField] private LocalPlayerMicrophoneController _microphoneController;
        [SerializeField] private UiStateHandler _stateHandler;
        [SerializeField] private GameObject _container;
        [SerializeField] private TMP_Text _textLabel;
        [SerializeField] private TMP_Text _shortcutText;

        [SerializeField] private string _pushToTalkLabel = "push to talk";
        [SerializeField] private string _pushToMuteLabel = "push to mute";

        private readonly InputControlMetadata _controlMetadata = new();

        private void OnEnable()
        {
            _microphoneController.MicrophoneMode.Subscribe(OnMicrophoneModeChanged, true);
            GameEvent.AddListener<ControlsChangedEvent>(OnControlsChanged);
        }

        private void OnDisable()
        {
            GameEvent.RemoveListener<ControlsChangedEvent>(OnControlsChanged);
            _microphoneController.MicrophoneMode.Unsubscribe(OnMicrophoneModeChanged);
        }

        private void OnControlsChanged(ControlsChangedEvent controlsChanged)
        {
            UpdateShortcut(_microphoneController.PushToTalkAction);
        }

        private void OnMicrophoneModeChanged(MicrophoneMode microphoneMode)
        {
            switch (microphoneMode)
            {
                // Voice activation hides the hint, but the shortcut is still read below.
                case MicrophoneMode.VoiceActivation:
                    _container.SetActive(false);
                    break;

                case MicrophoneMode.PushToMute:
                    _container.SetActive(true);
                    _textLabel.text = _pushToMuteLabel;
                    break;

                case MicrophoneMode.PushToTalk:
                    _container.SetActive(true);
                    _textLabel.text = _pushToTalkLabel;
                    break;
            }

            UpdateShortcut(_microphoneController.PushToTalkAction);
        }

        private void LateUpdate()
        {
            // State is applied only while the hint is visible.
            if (!_container.activeSelf)
            {
                return;
            }

            _stateHandler.ApplyState(GetCurrentState());
        }

        private void UpdateShortcut(InputActionConfig inputActionConfig)
        {
            InputManager.Active.ReadMetadata(inputActionConfig, _controlMetadata);
            _shortcutText.text = _controlMetadata.Label;
        }

        /// <summary>
        /// Any mode other than PushToTalk counts as push to mute. Example: PushToMute while
        /// transmitting gives PushToMuteInactive; PushToMute while not transmitting gives
        /// PushToMuteActive; PushToTalk while transmitting gives PushToTalkActive.
        /// </summary>
        private PushToTalkControlState GetCurrentState()
        {
            if (_microphoneController.IsTransmitting)
            {
                if (_microphoneController.MicrophoneMode.Value != MicrophoneMode.PushToTalk)
                {
                    return PushToTalkControlState.PushToMuteInactive;
                }

                return PushToTalkControlState.PushToTalkActive;
            }

            if (_microphoneController.MicrophoneMode.Value != MicrophoneMode.PushToTalk)
            {
                return PushToTalkControlState.PushToMuteActive;
            }

            return PushToTalkControlState.PushToTalkInactive;
        }

        /// <summary>
        /// Passed to the state handler as the state to apply.
        /// </summary>
        private enum PushToTalkControlState
        {
            PushToTalkInactive,
            PushToTalkActive,
            PushToMuteInactive,
            PushToMuteActive
        }
    }
}
