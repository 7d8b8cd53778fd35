/*
 * Sets the voice recorder's transmit flag every frame from the saved microphone mode and a
 * push-to-talk input, once the local player's recorder is known.
 */
using Bralezo.Scripts.GameSettings;
using Bralezo.Scripts.Input;
using Bralezo.Scripts.Utils.ValueReferences;
using Photon.Voice.Unity;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.LocalPlayer
{
	public class LocalPlayerMicrophoneController : LocalPlayerMonoBehaviour
	{
		[SerializeField] private InputActionConfig pushToTalkAction;

		private Recorder _recorder;
		public  InputActionConfig PushToTalkAction => pushToTalkAction;

		public ValueReference<MicrophoneMode> MicrophoneMode => LocalGameSettings.RuntimeSettings.MicrophoneMode;
		
		public bool IsTransmitting { get; private set; }

		protected override void OnLocalPlayerAssigned()
		{
			_recorder = LocalPlayer.GetComponentInChildren<Recorder>();
			// Re-enables the component, which the base class may have disabled while no local
			// player existed.
			enabled   = true;
		}

		private void Update()
		{
			// While character controls are off, the recorder keeps its last transmit setting.
			if (!InputManager.Active.IsCharacterControlsEnabled)
				return;
			
			switch (MicrophoneMode.Value)
			{
				case GameSettings.MicrophoneMode.VoiceActivation:
					_recorder.TransmitEnabled = true;
					break;
				case GameSettings.MicrophoneMode.PushToTalk:
					_recorder.TransmitEnabled = pushToTalkAction.IsActionBusy;
					break;
				case GameSettings.MicrophoneMode.PushToMute:
					// Push-to-mute reuses the push-to-talk input, inverted.
					_recorder.TransmitEnabled = !pushToTalkAction.IsActionBusy;
					break;
			}
			
			// An unlisted mode leaves the recorder flag, and so this value, unchanged.
			IsTransmitting = _recorder.TransmitEnabled;
		}
	}
}
