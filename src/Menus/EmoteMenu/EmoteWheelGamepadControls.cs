/*
 * Turns a gamepad stick into the emote wheel's input vector and treats a small radius as no input.
 * It reads a private clone of the assigned action set to analog composite mode, and sends updates
 * only when the wheel has just opened or the stick moved. Pushing opposite the selected slice
 * cancels the selection. That slice stays cancelled until the stick stops pointing opposite it or
 * returns to centre.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Composites;
using UnityEngine.Serialization;

namespace Bralezo.Scripts.Menus.EmoteMenu
{
	[RequireComponent(typeof(EmoteMenuPanel))]
	public class EmoteWheelGamepadControls : MonoBehaviour
	{
		[FormerlySerializedAs("_leftStickInput")]
		[SerializeField]
		[Tooltip("A Vector2 input action bound to <Gamepad>/leftStick.")]
		private InputActionReference _emoteSelectInput;
		
		[SerializeField, Range(0, 1)]
		private float _ignoreRadius = 0.2f;

		private EmoteMenuPanel _emoteMenu;
		private InputAction _inputAction;
		private Vector2 _previousInputVector;
		private SpawnedEmoteSliceData _cancelledSlice;
		private bool _wasOpen;

		private void Awake()
		{
			_emoteMenu = GetComponent<EmoteMenuPanel>();
		}

		private void OnEnable()
		{
			if (_emoteSelectInput == null || _emoteSelectInput.action == null)
			{
				Debug.LogError("Assign a stick Vector2 input action to the emote wheel gamepad controls.", this);
				enabled = false;
				return;
			}

			// The clone means the mode override, Enable and Dispose apply to this copy only, not
			// to the referenced action.
			_inputAction = _emoteSelectInput.action.Clone();
			_inputAction.ApplyParameterOverride("2DVector:mode", (int)Vector2Composite.Mode.Analog);
			_inputAction.Enable();

			_previousInputVector = Vector2.zero;
			_cancelledSlice = null;
			_wasOpen = false;
		}

		private void OnDisable()
		{
			if (_inputAction != null)
			{
				_inputAction.Disable();
				_inputAction.Dispose();
				_inputAction = null;
			}

			_wasOpen = false;
			_cancelledSlice = null;
		}

		private void Update()
		{
			if (!_emoteMenu.IsOpen)
			{
				_wasOpen = false;
				_cancelledSlice = null;
				return;
			}

			var inputVector = _inputAction.ReadValue<Vector2>();
			// With the default 0.2, any stick length of 0.2 or less counts as zero.
			if (inputVector.sqrMagnitude <= _ignoreRadius * _ignoreRadius)
			{
				inputVector = Vector2.zero;
			}

			// On the first open frame the update is forced, even if the vector equals the one from
			// before the wheel opened.
			if (!_wasOpen || inputVector != _previousInputVector)
			{
				UpdateSelection(inputVector);
			}

			_previousInputVector = inputVector;
			_wasOpen = true;
		}

		private void UpdateSelection(Vector2 inputVector)
		{
			if (inputVector == Vector2.zero)
			{
				_cancelledSlice = null;
				return;
			}

			if (_cancelledSlice != null)
			{
				// While the stick still points opposite the cancelled slice, nothing is sent, so
				// the wheel stays cleared.
				if (_cancelledSlice.IsVectorPointingToSlice(-inputVector))
				{
					return;
				}

				_cancelledSlice = null;
			}

			// A stick pointing opposite a selected slice cancels it and sends zero instead of
			// selecting the slice on that side.
			foreach (var spawnedSlice in _emoteMenu.SpawnedEmoteSlices)
			{
				if (!spawnedSlice.Slice.IsSelected || !spawnedSlice.IsVectorPointingToSlice(-inputVector))
				{
					continue;
				}

				_cancelledSlice = spawnedSlice;
				_emoteMenu.SetInputVector(Vector2.zero);
				return;
			}

			_emoteMenu.SetInputVector(inputVector);
		}
	}
}
