/*
 * Lets the player crouch through networked input and shrinks the character's capsule while
 * crouched. The local client writes the crouch button into the network input. ReadInput turns it
 * into the networked IsCrouching flag only while the character is grounded, and Execute applies
 * the matching height during the kinematic speed stage. It also feeds a crouch entry to the player
 * action UI.
 */
using Fusion;
using Fusion.Addons.KCC;
using Bralezo.Scripts.Gameplay.UI.PlayerActions;
using Bralezo.Scripts.Input;
using UnityEngine;

namespace Bralezo.Scripts.CharacterController.Abilities.Crouch
{
	public class CrouchProcessor : NetworkKCCProcessor, ISetKinematicSpeed,
		IActorNetworkInputWriter, IActorNetworkInputReader, IPlayerActionContextInfoProvider
	{
		[SerializeField]
		private InputActionConfig _inputActionConfig;
		
		[SerializeField]
		[Tooltip("Capsule collider height when crouching.")]
		private float _colliderHeight = 1.4f;
		
		[SerializeField]
		[Space]
		private PlayerActionContextInfoSettings _actionInfoSettings = new();

		/// <summary>
		/// A single info object, registered once and restyled on each UpdateActionContextInfo.
		/// </summary>
		[Space]
		private readonly PlayerActionContextInfo _actionInfo = new();

		[Networked, UnityEngine.Scripting.Preserve]
		public NetworkBool IsCrouching { get; private set; }

		private KCC _kcc;

		/// <summary>
		/// Height taken from the KCC settings when the processor enters; it is restored whenever
		/// the character is not crouching.
		/// </summary>
		private float _defaultColliderHeight; 

		// FOR DEBUGGING ONLY! Second device using keyboard and mouse will interfer
		[SerializeField]
		private bool _debugCrouch;

		public override void OnEnter(KCC kcc, KCCData data)
		{
			_kcc = kcc;
			// Must run before Execute or ReadInput, which both use _kcc and this height.
			_defaultColliderHeight = _kcc.Settings.Height;
		}

		public void Execute(ISetKinematicSpeed stage, KCC kcc, KCCData data)
		{
			// Adjust collider height when in crouch mode
			if (IsCrouching)
			{
				kcc.Settings.Height = _colliderHeight;
			}
			else
			{
				kcc.Settings.Height = _defaultColliderHeight;
			}
		}

		public void WriteInput(ref ActorNetworkInput input)
		{
			// The debug flag holds the button down regardless of the physical key.
			input.Actions.Set(_inputActionConfig.NetworkButtonId,
				_debugCrouch || _inputActionConfig.InputActionRef.action.IsPressed());
		}

		public void ReadInput(ActorNetworkInput current, ActorNetworkInput previous)
		{
			bool actionButtonPressed = current.Actions.IsSet(_inputActionConfig.NetworkButtonId);
			// Crouching needs both the held button and ground contact, so leaving the ground ends
			// a crouch even if the button stays held.
			SetCrouching(actionButtonPressed && _kcc.Data.IsGrounded);
		}

		public void SetCrouching(bool crouch)
		{
			IsCrouching = crouch;
		}

		public void RegisterActionContextInfo(System.Collections.Generic.List<PlayerActionContextInfo> contextInfoList)
		{
			_actionInfoSettings.InitializeMissingLabels();

			_actionInfo.Provider = this;
			_actionInfo.InputActionConfig = _inputActionConfig;
			
			if (_actionInfoSettings.ShowContextInfo)
			{
				contextInfoList.Add(_actionInfo);
			}
		}

		public void UpdateActionContextInfo()
		{
			_actionInfoSettings.Apply(_actionInfo, GetContextInfoStyle());
		}

		private PlayerActionContextInfoStyle GetContextInfoStyle()
		{
			// Order matters: an inactive KCC hides the entry before any crouch state is checked,
			// and an active crouch shows Active even in midair.
			if (!_kcc.IsActive)
			{
				return PlayerActionContextInfoStyle.Hidden;
			}
			
			if (IsCrouching)
			{
				return PlayerActionContextInfoStyle.Active;
			}

			if (!_kcc.Data.IsGrounded)
			{
				return PlayerActionContextInfoStyle.Impossible;
			}
			
			return PlayerActionContextInfoStyle.Possible;
		}
	}
}
