/*
 * Turns networked player input into KCC motion and ability calls. Each tick it checks the look
 * rotation, applies it within the pitch limits, rotates the 2D move input by the KCC rotation into
 * a world direction, and passes the current and previous input to every cached child reader; on
 * forward ticks it also starts or stops input-bound abilities. In LateUpdate, the input-authority
 * client pushes its render look rotation to the KCC ahead of the next tick, and the look origin
 * eases toward its crouch or standing offset and takes on the pitch.
 */
using System.Collections.Generic;
using Fusion;
using Fusion.Addons.KCC;
using Bralezo.Scripts.CharacterController.Abilities;
using Bralezo.Scripts.CharacterController.Abilities.Crouch;
using UnityEngine;
using UnityEngine.Serialization;
using CrouchProcessor = Bralezo.Scripts.CharacterController.Abilities.Crouch.CrouchProcessor;

namespace Bralezo.Scripts.CharacterController
{
	[DefaultExecutionOrder(-5)]
	[NetworkBehaviourWeaved(0)]
	public sealed class ActorInputProcessor : ActorNetworkComponent, ILookRotationClamp
	{
		public KCC KCC;
		public ActorPlayerInput Input;

		[SerializeField] private float _minPitch = -75f;
		[SerializeField] private float _maxPitch = 75f;
		
		[FormerlySerializedAs("_cameraPivot"), FormerlySerializedAs("CameraPivot")] [SerializeField]
		private Transform _lookOrigin;
		
		[SerializeField] private Vector3 _crouchingLookOriginOffset;
		private Vector3 _originalLookOriginOffset;

		private readonly List<IActorNetworkInputReader> _inputReaders = new();
		private CrouchProcessor _crouchProcessor;

		public override void Spawned()
		{
			_originalLookOriginOffset = _lookOrigin.localPosition;
			_crouchProcessor = KCC.GetProcessor<CrouchProcessor>();
			RefreshInputReaders();
		}

		public Vector2 ClampLookRotation(Vector2 lookRotation)
		{
			lookRotation.x = Mathf.Clamp(lookRotation.x, _minPitch, _maxPitch);
			// Pitch is clamped and yaw is wrapped into [-180, 180): pitch 80 becomes 75, and yaw
			// 190 becomes Repeat(370, 360) - 180 = -170.
			lookRotation.y = Mathf.Repeat(lookRotation.y + 180, 360) - 180;
			return lookRotation;
		}

		/// <summary>
		/// Refreshes the input readers cache, should be called every time a new reader is to be added.
		/// </summary>
		public void RefreshInputReaders()
		{
			_inputReaders.Clear();
			// Unity's GetComponentsInChildren includes this GameObject and skips inactive
			// children.
			_inputReaders.AddRange(GetComponentsInChildren<IActorNetworkInputReader>());
		}

		public override void FixedUpdateNetwork()
		{
			// Get look rotation from network input
			var lookRotation = Input.CurrentInput.LookRotation;

			if (float.IsNaN(lookRotation.x) || float.IsNaN(lookRotation.y) ||
			    float.IsInfinity(lookRotation.x) || float.IsInfinity(lookRotation.y))
			{
				// safety: fallback so KCC doesn’t get spammed every frame
				Debug.LogError($"Invalid KCC look input: {lookRotation}, " +
				               $"dt={Time.deltaTime}, udt={Time.unscaledDeltaTime}, " +
				               $"frame={Time.frameCount}");
				// Falls back to the KCC's current pitch and yaw, so a bad input leaves the view
				// unchanged.
				lookRotation = KCC
					.GetLookRotation(pitch: true, yaw: true);
			}

			// Update view
			KCC.SetLookRotation(lookRotation, _minPitch, _maxPitch);
			
			// Calculate local-space direction by amount and relative direction
			var moveDirection = KCC.Data.TransformRotation * new Vector3(Input.CurrentInput.MoveDirection.x, 0, Input.CurrentInput.MoveDirection.y);
			KCC.SetInputDirection(moveDirection);

			// Process custom input values provided by custom input readers
			foreach (var reader in _inputReaders)
				reader.ReadInput(Input.CurrentInput, Input.PreviousInput);

			UpdateAbilities();
		}

		private void UpdateAbilities()
		{
			// Skipped on resimulated ticks so that a press is not acted on twice.
			if (!Runner.IsForward) return;

			foreach (var ability in Actor.Abilities)
			{
				if( ability is not IInputActionActorAbility inputAction ) continue;
				// WasPressed compares against the previous tick's buttons, so it is true only on
				// the tick the button goes down.
				var pressed = Input.CurrentInput.Actions.WasPressed(Input.PreviousInput.Actions, inputAction.InputActionConfig.NetworkButtonId);

				switch (inputAction.InputActionMode)
				{
					case InputActionAbilityMode.Button:
						if (!pressed) break;
						ability.TryStartAbility();
						break;
					case InputActionAbilityMode.Toggle:
						if (!pressed) break;
						if (ability.IsAbilityActive) ability.TryStopAbility();
						else ability.TryStartAbility();
						break;
					case InputActionAbilityMode.Hold:
						var isReleased = !Input.CurrentInput.Actions.IsSet(inputAction.InputActionConfig.NetworkButtonId);
						// A held press on an already active ability does nothing; stopping waits
						// for the button to be released.
						if (pressed && !ability.IsAbilityActive)
						{
							Actor.Debug.Log(ability, "Trying to start ability...");
							ability.TryStartAbility();
						}
						else if (isReleased && ability.IsAbilityActive)
						{
							Actor.Debug.Log(ability, "Trying to stop ability...");
							ability.TryStopAbility();
						}

						break;
				}
			}
		}

		private void LateUpdate()
		{
			// Guards the frames before spawn, when Object and the processors are not ready yet.
			if(Object == null || !Actor.IsSpawned) return;
			
			// Update input directly for local player, it has to be updated to KCC before fixed update to provide responsive controls
			if (HasInputAuthority) KCC.SetLookRotation(Input.GetLocalRenderLookRotation(), _minPitch, _maxPitch);
			
			var lookOriginOffsetTarget = _crouchProcessor.IsCrouching
				? _crouchingLookOriginOffset
				: _originalLookOriginOffset;
			
			var actualPosition = _lookOrigin.localPosition;
			// Closes about 12 * deltaTime of the remaining gap each frame, roughly 20% at 60 fps.
			_lookOrigin.localPosition = Vector3.Lerp(actualPosition, lookOriginOffsetTarget, Time.deltaTime * 12);
			
			var lookRotation = KCC.Data.GetLookRotation(true, false);
			// Only the pitch is taken; yaw is left out of the look origin.
			_lookOrigin.localRotation = Quaternion.Euler(lookRotation);
		}
	}
}
