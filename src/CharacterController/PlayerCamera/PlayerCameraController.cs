/*
 * Drives the local player's camera rig in two modes. Normally, each LateUpdate moves this rig
 * toward the player's camera target using the active profile's position and rotation smoothing. It
 * also sets the culling mask from the profile and blends the field of view toward the zoomed or
 * normal value depending on whether the zoom action is held. A recording free camera can be
 * switched on instead: the camera is moved onto this rig at its current world pose, character
 * controls are released, and UpdateFreeCamera flies it from keyboard, mouse and gamepad input in
 * unscaled time. Turning it off, disabling the component or losing a prerequisite restores the
 * saved parent, local pose, culling mask and shaker state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ExternPropertyAttributes;
using Bralezo.Scripts.Gameplay;
using Bralezo.Scripts.Gameplay.Health;
using Bralezo.Scripts.GameSettings;
using Bralezo.Scripts.Gameplay.LocalPlayer;
using Bralezo.Scripts.CharacterController.MovingPlatform;
using Bralezo.Scripts.Input;
using Bralezo.Scripts.Trailer;
using Bralezo.Scripts.Utils.Configuration;
using UnityEngine;
using UnityEngine.InputSystem;
using Random = UnityEngine.Random;

namespace Bralezo.Scripts.CharacterController.PlayerCamera
{
	public class PlayerCameraController : LocalPlayerMonoBehaviour
	{
		private InputManager _freeCameraInput;
		private PlayerActor _freeCameraPlayer;
		private RecordingPlayerPresentation _freeCameraPresentation;
		/// <summary>
		/// Parent, local pose and culling mask are saved when freecam starts and written back by
		/// StopFreeCamera.
		/// </summary>
		private Transform _cameraParent;
		private Vector3 _cameraLocalPosition;
		private Quaternion _cameraLocalRotation;
		/// <summary>
		/// Freecam goal position: input moves it and the camera damps toward it. It is resynced to
		/// the camera's pose whenever input pauses, so resuming does not jump.
		/// </summary>
		private Vector3 _freeCameraTargetPosition;
		private Vector3 _freeCameraVelocity;
		/// <summary>
		/// Pose that is held every frame while the player controls their character during freecam.
		/// </summary>
		private Quaternion _freeCameraParkedRotation;
		/// <summary>
		/// Pitch is kept in -89..89 by way of DeltaAngle, and yaw in 0..360.
		/// </summary>
		private float _freeCameraPitch;
		private float _freeCameraYaw;
		private int _cameraCullingMask;
		private PlayerCameraShaker _freeCameraShaker;
		private bool _cameraShakeWasEnabled;
		/// <summary>
		/// False for the first input frame after start, pause or a mode switch, so any mouse delta
		/// that built up meanwhile is dropped instead of turning the view.
		/// </summary>
		private bool _freeCameraWasAcceptingInput;

		public bool IsFreeCameraActive { get; private set; }
		public bool IsFreeCameraPlayerControlActive { get; private set; }
		public FreeCameraSettings FreeCamera => _freeCamera;

		/// <summary>
		/// Enabling snapshots the camera's current setup, moves the camera onto this rig without
		/// changing the view, and releases character controls claimed by this object. Disabling
		/// hands off to StopFreeCamera. A call with the current state returns early.
		/// </summary>
		public void SetFreeCameraActive(bool active)
		{
			if (active)
				RecordingTools.EnsureAvailable();

			if (active == IsFreeCameraActive)
				return;

			if (!active)
			{
				StopFreeCamera();
				return;
			}

			if (!isActiveAndEnabled || _camera == null || _target == null || GameManager.LocalPlayer == null || GameManager.Input == null)
				throw new InvalidOperationException("Freecam requires an active local player and camera.");

			var cameraTransform = _camera.transform;
			var worldPosition = cameraTransform.position;
			var worldRotation = cameraTransform.rotation;
			_freeCameraShaker = _camera.GetComponent<PlayerCameraShaker>();
			// The shaker's state is remembered so StopFreeCamera re-enables it only if it was
			// enabled before.
			_cameraShakeWasEnabled = _freeCameraShaker != null && _freeCameraShaker.enabled;
			if (_cameraShakeWasEnabled)
				_freeCameraShaker.enabled = false;
			_cameraParent = cameraTransform.parent;
			_cameraLocalPosition = cameraTransform.localPosition;
			_cameraLocalRotation = cameraTransform.localRotation;
			_cameraCullingMask = _camera.cullingMask;

			// Moving the camera onto this rig keeps its world pose, so the first freecam frame
			// starts exactly where the player view was.
			cameraTransform.SetParent(transform, true);
			cameraTransform.SetPositionAndRotation(worldPosition, worldRotation);
			_freeCameraTargetPosition = worldPosition;
			_freeCameraVelocity = Vector3.zero;
			// DeltaAngle maps Unity's 0..360 euler pitch to signed degrees, e.g. 350 becomes -10,
			// which matches the -89..89 clamp used while flying.
			_freeCameraPitch = Mathf.DeltaAngle(0f, worldRotation.eulerAngles.x);
			_freeCameraYaw = worldRotation.eulerAngles.y;
			_freeCameraWasAcceptingInput = false;
			// Adds the LocalPlayerHead layer so the player's own head is rendered in freecam. The
			// original mask was saved above.
			_camera.cullingMask |= LayerMask.GetMask("LocalPlayerHead");

			_freeCameraPlayer = GameManager.LocalPlayer;
			_freeCameraPresentation = new RecordingPlayerPresentation(_freeCameraPlayer, cameraTransform);

			_freeCameraInput = GameManager.Input;
			IsFreeCameraActive = true;
			// From the next LateUpdate on, the rig follows UpdateFreeCamera instead of the target.
			_freeCameraInput.DisableCharacterControls(gameObject);
		}

		/// <summary>
		/// Switches freecam between flying the camera and letting the player move their character
		/// while the camera stays parked. In both directions the current camera pose becomes the
		/// parked pose and the new flight start, so toggling never jumps the view.
		/// </summary>
		public void SetFreeCameraPlayerControl(bool active)
		{
			RecordingTools.EnsureAvailable();
			if (!IsFreeCameraActive)
				throw new InvalidOperationException("Enable freecam before switching to player control.");
			if (active == IsFreeCameraPlayerControlActive)
				return;

			var cameraTransform = _camera.transform;
			_freeCameraTargetPosition = cameraTransform.position;
			_freeCameraParkedRotation = cameraTransform.rotation;
			_freeCameraVelocity = Vector3.zero;
			_freeCameraPitch = Mathf.DeltaAngle(0f, cameraTransform.eulerAngles.x);
			_freeCameraYaw = cameraTransform.eulerAngles.y;
			_freeCameraWasAcceptingInput = false;
			IsFreeCameraPlayerControlActive = active;

			if (active)
				_freeCameraInput.EnableCharacterControls(gameObject);
			else
				_freeCameraInput.DisableCharacterControls(gameObject);
		}

		/// <summary>
		/// Restores the camera if the component is disabled during freecam, so it is not left
		/// reparented and re-masked.
		/// </summary>
		private void OnDisable()
		{
			if (IsFreeCameraActive)
				StopFreeCamera();
		}

		/// <summary>
		/// Clears both flags first so LateUpdate goes back to normal following. The camera returns
		/// to its saved parent, or to this rig if that parent is gone, with its saved local pose.
		/// The rig snaps to the target and its velocity and zoom time are reset, so following does
		/// not smooth in from the freecam spot and the next zoom blend starts from zero.
		/// </summary>
		private void StopFreeCamera()
		{
			IsFreeCameraActive = false;
			IsFreeCameraPlayerControlActive = false;
			_freeCameraPresentation?.Dispose();
			_freeCameraPresentation = null;
			if (_camera != null)
			{
				_camera.transform.SetParent(_cameraParent != null ? _cameraParent : transform, false);
				_camera.transform.SetLocalPositionAndRotation(_cameraLocalPosition, _cameraLocalRotation);
				_camera.cullingMask = _cameraCullingMask;
			}
			if (_freeCameraShaker != null)
				_freeCameraShaker.enabled = _cameraShakeWasEnabled;
			if (_freeCameraInput != null)
				_freeCameraInput.EnableCharacterControls(gameObject);
			if (_target != null)
				transform.SetPositionAndRotation(_target.transform.position, _target.transform.rotation);
			_posVelocity = Vector3.zero;
			_zoomTime = 0f;
			_freeCameraInput = null;
			_freeCameraPlayer = null;
		}

		private void UpdateFreeCamera()
		{
			// Stops freecam if the recording tools are no longer available, a needed reference is
			// gone, or the local player changed since freecam started.
			if (!RecordingTools.IsAvailable || _camera == null || _freeCameraInput == null || _target == null || _freeCameraPlayer == null || _freeCameraPlayer != GameManager.LocalPlayer)
			{
				StopFreeCamera();
				return;
			}

			if (IsFreeCameraPlayerControlActive)
			{
				_camera.transform.SetPositionAndRotation(_freeCameraTargetPosition, _freeCameraParkedRotation);
				return;
			}

			// When the app is unfocused, the cursor is unlocked or another claimant holds
			// character controls, flight state is resynced to the current camera pose and input is
			// ignored. The next active frame then continues from here without a jump.
			if (!Application.isFocused || Cursor.lockState != CursorLockMode.Locked || _freeCameraInput.HasOtherCharacterControlClaimants(gameObject))
			{
				_freeCameraTargetPosition = _camera.transform.position;
				_freeCameraVelocity = Vector3.zero;
				_freeCameraPitch = Mathf.DeltaAngle(0f, _camera.transform.eulerAngles.x);
				_freeCameraYaw = _camera.transform.eulerAngles.y;
				_freeCameraWasAcceptingInput = false;
				return;
			}

			// Unscaled time keeps freecam moving while the game is paused or time-scaled.
			var deltaTime = Time.unscaledDeltaTime;
			if (deltaTime <= 0f)
				return;

			var keyboard = Keyboard.current;
			var mouse = Mouse.current;
			var gamepad = Gamepad.current;
			var mouseDelta = Vector2.zero;
			var movement = Vector3.zero;
			var shift = false;
			var slow = false;

			// Scrolling multiplies the speed by 1.2 per scrolling frame, using direction only: 5
			// becomes 6 on scroll up or about 4.17 on scroll down, clamped to 0.05..200. The value
			// is written into the settings, so it is kept for later flights.
			if (mouse != null && _freeCameraWasAcceptingInput)
			{
				mouseDelta = mouse.delta.ReadValue() * _freeCamera.LookSensitivity;
				var scroll = mouse.scroll.ReadValue().y;
				if (scroll != 0f)
					_freeCamera.MoveSpeed = Mathf.Clamp(_freeCamera.MoveSpeed * Mathf.Pow(1.2f, Mathf.Sign(scroll)), 0.05f, 200f);
			}
			_freeCameraWasAcceptingInput = true;

			if (keyboard != null)
			{
				// D/A strafe, E or Space rises, Q sinks, and W/S move forward and back; each axis
				// is -1, 0 or 1.
				movement = new Vector3(
					(keyboard.dKey.isPressed ? 1f : 0f) - (keyboard.aKey.isPressed ? 1f : 0f),
					(keyboard.eKey.isPressed || keyboard.spaceKey.isPressed ? 1f : 0f) - (keyboard.qKey.isPressed ? 1f : 0f),
					(keyboard.wKey.isPressed ? 1f : 0f) - (keyboard.sKey.isPressed ? 1f : 0f));
				shift = keyboard.leftShiftKey.isPressed || keyboard.rightShiftKey.isPressed;
				slow = keyboard.leftCtrlKey.isPressed || keyboard.rightCtrlKey.isPressed;
			}

			if (gamepad != null)
			{
				var gamepadMove = gamepad.leftStick.ReadValue();
				movement += new Vector3(gamepadMove.x, gamepad.rightTrigger.ReadValue() - gamepad.leftTrigger.ReadValue(), gamepadMove.y);
				// Stick look is a rate in degrees per second, so it is scaled by deltaTime; the
				// mouse delta is already per frame.
				mouseDelta += gamepad.rightStick.ReadValue() * _freeCamera.GamepadLookSpeed * deltaTime;
				shift |= gamepad.rightShoulder.isPressed;
				slow |= gamepad.leftShoulder.isPressed;
			}

			// Moving the mouse up lowers pitch, which tilts a Unity camera upward. The clamp stops
			// just short of straight up or down so the view never flips.
			_freeCameraPitch = Mathf.Clamp(_freeCameraPitch - mouseDelta.y, -89f, 89f);
			_freeCameraYaw = Mathf.Repeat(_freeCameraYaw + mouseDelta.x, 360f);
			// Stops diagonals from being faster: W+D gives (1,0,1), of length about 1.41, which is
			// scaled to 1.
			movement = Vector3.ClampMagnitude(movement, 1f);

			var speed = _freeCamera.MoveSpeed;
			// Shift gives x4 and Ctrl gives x0.25; holding both leaves the base speed.
			if (shift)
				speed *= 4f;
			if (slow)
				speed *= 0.25f;

			var cameraTransform = _camera.transform;
			// Strafing and forward movement follow the camera, but vertical movement uses world
			// up, so Q and E always rise and sink straight. The second clamp keeps forward plus
			// rise at unit length too.
			var movementWorld = cameraTransform.right * movement.x + Vector3.up * movement.y + cameraTransform.forward * movement.z;
			_freeCameraTargetPosition += Vector3.ClampMagnitude(movementWorld, 1f) * speed * deltaTime;
			// The target moves at once; the camera damps toward it and toward the pitch/yaw
			// rotation with the freecam settings.
			ApplyPoseSmoothing(_camera.transform, _freeCameraTargetPosition, Quaternion.Euler(_freeCameraPitch, _freeCameraYaw, 0f), ref _freeCameraVelocity, _freeCamera.PositionSmoothTime, _freeCamera.RotationSmoothing, deltaTime);
		}

		/// <summary>
		/// Inspector values for freecam; MoveSpeed is also changed at runtime by the scroll wheel.
		/// </summary>
		[Serializable]
		public class FreeCameraSettings
		{
			[Min(0.05f)] [Tooltip("Flight speed in world units per second. Mouse wheel adjusts this during flight.")]
			public float MoveSpeed = 5f;
			[Min(0f)] [Tooltip("Degrees per mouse pixel.")]
			public float LookSensitivity = 0.1f;
			[Min(0f)] [Tooltip("Controller look speed in degrees per second at full stick deflection.")]
			public float GamepadLookSpeed = 90f;
			[Min(0f)] [Tooltip("Position smoothing time in seconds. Zero disables smoothing.")]
			public float PositionSmoothTime = 0.5f;
			[Min(0f)] [Tooltip("Lower positive values = slower/smoother rotation. Zero disables smoothing.")]
			public float RotationSmoothing = 3f;
		}
		
		[SerializeField] private FreeCameraSettings _freeCamera = new FreeCameraSettings();
		[SerializeField] private Camera _camera;
		[SerializeField] private PlayerCameraHeadboneInfluencer _headboneInfluencer;
		[SerializeField] private string _defaultProfileId = "default";

		[Tooltip("Dynamically assigned by the local player.")]
		[SerializeField] private PlayerCameraTarget _target;
		
		[Space]
		[SerializeField] private List<PlayerCameraProfile> _profiles = new();
		[SerializeField] private InputActionReference _zoomAction;

		/// <summary>
		/// Receives the rig and _posVelocity before each normal-mode damping step, so any change it
		/// makes is seen by SmoothDamp in the same frame.
		/// </summary>
		private readonly ActorMovingPlatformTracker _platformTracker = new();
		/// <summary>
		/// SmoothDamp velocity for normal following; it is cleared when freecam stops.
		/// </summary>
		private Vector3 _posVelocity;
		public PlayerCameraProfile ActiveProfile { get; private set; }
		public bool IsZoomActive { get; private set; }

		/// <summary>
		/// Named camera setup chosen through ToggleProfile. While active, it sets the culling mask,
		/// the following smoothing and the normal and zoomed field of view each frame.
		/// </summary>
		[Serializable]
		public class PlayerCameraProfile 
		{
			public string ProfileId;
			public LayerMaskVariable LayerMask;
			public float FieldOfView = 90f;
			
			[Header("Smoothing")]
			[Tooltip("Put to 0 to disable - can conflict with FP arms/models.")]
			public float PositionSmoothTime = 0.01f;
			[Tooltip("Lower positive values = slower/smoother rotation. Zero disables smoothing.")]
			[UnityEngine.Serialization.FormerlySerializedAs("RotationSpeed")] public float RotationSmoothing = 12f;
			
			[Header("Zoom")]
			public float ZoomFieldOfView = 60f;
			
			[Label("Zoom In time")]
			[Tooltip("How fast should FOV change?")]
			public float ZoomInLerpTime = 0.15f;
			
			[Label("Zoom Out time")]
			[Tooltip("How fast should FOV change?")]
			public float ZoomOutLerpTime = 0.15f;
		}

		/// <summary>
		/// Selects the default profile, finds the player's camera target, gives it to the head-bone
		/// influencer, and ties that influencer's enabled state to the player being alive.
		/// </summary>
		protected override void OnLocalPlayerAssigned()
		{
			ToggleProfile(_defaultProfileId);
			_target = LocalPlayer.GetComponentInChildren<PlayerCameraTarget>();
			_headboneInfluencer.SetCameraTarget(_target);
			LocalPlayer.LifeStatus.LifeStateChangedLocal += OnLifeStateChanged;
		}

		private void OnLifeStateChanged(LifeStateChangedData data)
		{
			_headboneInfluencer.enabled = data.LifeState == LifeState.Alive;
		}

		/// <summary>
		/// Runs after Update so the rig follows the target's final pose for the frame. Without a
		/// target nothing moves; without a profile the rig snaps to the target with no smoothing,
		/// zoom or mask change.
		/// </summary>
		private void LateUpdate()
		{
			if (IsFreeCameraActive)
			{
				UpdateFreeCamera();
				return;
			}
			if (_target == null) return;
			if (ActiveProfile != null)
				ApplyProfile(ActiveProfile);
			else
				transform.SetPositionAndRotation(_target.transform.position, _target.transform.rotation);
		}

		private void ApplyProfile(PlayerCameraProfile profile) 
		{
			_camera.cullingMask = profile.LayerMask.Value;
			ApplySmoothing(profile);
			ApplyZoom(profile);
		}

		private void ApplyZoom(PlayerCameraProfile profile) 
		{
			// Sampled every frame. A change between held and released resets _zoomTime so the new
			// blend starts from zero.
			var zoomInput = _zoomAction.action.inProgress;
			if (zoomInput) 
			{
				if (!IsZoomActive) 
					_zoomTime = 0f; // Start zooming in

				ChangeFieldOfView(profile.ZoomFieldOfView, profile.ZoomInLerpTime);
			} 
			else 
			{
				if (IsZoomActive)
					_zoomTime = 0f; // Start zooming out

				ChangeFieldOfView(profile.FieldOfView, profile.ZoomOutLerpTime);
			}
			IsZoomActive = zoomInput;
		}

		/// <summary>
		/// Elapsed time of the current FOV blend; ChangeFieldOfView stops once it reaches the
		/// duration.
		/// </summary>
		private float _zoomTime = 0f;
		/// <summary>
		/// Each frame lerps from the camera's current FOV by a smoothstep of elapsed/duration, so
		/// the gap closes faster than smoothstep alone, and the last frame, at blend 1, lands on
		/// the target. For example, 0.15 s at 60 fps takes about 9 frames.
		/// </summary>
		private void ChangeFieldOfView(float targetFieldOfView, float duration) 
		{
			if (_zoomTime >= duration) 
				return;

			_zoomTime += Time.deltaTime;
			var t = Mathf.Clamp01(_zoomTime / duration);
			var blend = Mathf.SmoothStep(0f, 1f, t);
			_camera.fieldOfView = Mathf.Lerp(_camera.fieldOfView, targetFieldOfView, blend);
		}

		private void ApplySmoothing(PlayerCameraProfile profile) {
			_platformTracker.ApplyPlatformDelta(GameManager.LocalPlayer, transform, ref _posVelocity);
			ApplyPoseSmoothing(transform, _target.transform.position, _target.transform.rotation, ref _posVelocity, profile.PositionSmoothTime, profile.RotationSmoothing, Time.deltaTime);
		}

		/// <summary>
		/// Shared by both modes. Position uses SmoothDamp, or snaps when the smooth time is zero or
		/// less. Rotation moves a frame-rate-independent share of the remaining angle: smoothing 12
		/// at 60 fps gives 1 - e^-0.2, about 18% per frame; zero or less snaps.
		/// </summary>
		private static void ApplyPoseSmoothing(Transform cameraTransform, Vector3 targetPosition, Quaternion targetRotation, ref Vector3 velocity, float positionSmoothTime, float rotationSmoothing, float deltaTime)
		{
			if (positionSmoothTime > 0f)
				cameraTransform.position = Vector3.SmoothDamp(cameraTransform.position, targetPosition, ref velocity, positionSmoothTime, Mathf.Infinity, deltaTime);
			else
				cameraTransform.position = targetPosition;

			if (rotationSmoothing > 0f)
			{
				var blend = 1f - Mathf.Exp(-rotationSmoothing * deltaTime);
				cameraTransform.rotation = Quaternion.Slerp(cameraTransform.rotation, targetRotation, blend);
			}
			else
			{
				cameraTransform.rotation = targetRotation;
			}
		}
		
		/// <summary>
		/// Selecting the active profile again falls back to the default profile, and an unknown id
		/// leaves the active profile unchanged.
		/// </summary>
		public void ToggleProfile(string profileId) 
		{
			if (ActiveProfile?.ProfileId == profileId) 
				ActiveProfile = _profiles.FirstOrDefault(p => p.ProfileId == _defaultProfileId);
			else 
			{
				var profile = _profiles.FirstOrDefault(p => p.ProfileId == profileId);
				if (profile != null) 
					ActiveProfile = profile;
			}
		}
	}
}
