/*
 * Renders through its own camera in place of the main camera while enabled, following the main
 * camera's position and rotation with damping. Enabling swaps which camera renders and switches
 * the character camera controller to the trailer view type; disabling swaps back and restores the
 * Combat view. Each LateUpdate copies the culling mask and field of view, then eases toward the
 * main camera's pose.
 */
using Opsive.UltimateCharacterController.Camera;
using Opsive.UltimateCharacterController.FirstPersonController.Camera.ViewTypes;
using UnityEngine;

namespace Bralezo.Scripts.Trailer
{
	public class SmoothedTrailerCamera : MonoBehaviour
	{
		[Header("Smoothing")]
		[Tooltip("Put to 0 to disable - can conflict with FP arms/models.")]
		public float _positionSmoothTime = 0.01f;
		[Tooltip("Higher = slower/smoother rotation")]
		public float _rotationSpeed = 12f;

		[SerializeField] private Camera _mainCamera;

		private Camera _camera;
		private CameraController _cameraController;
		private Vector3 _posVelocity;
		private TrailerFirstPersonCombatView _customView;

		private void Awake()
		{
			_camera = GetComponent<Camera>();
			// The camera stays off until OnEnable turns it on; Awake runs before OnEnable, so the
			// controller and view are already found by then.
			_camera.enabled = false;
			_cameraController =_mainCamera.GetComponent<CameraController>();
			this._customView = _cameraController.GetViewType<TrailerFirstPersonCombatView>();
			// Detached from its parent, so this camera moves only through the smoothing below.
			transform.SetParent(null);
		}

		private void OnEnable()
		{
			_mainCamera.enabled = false;
			_camera.enabled = true;
			_cameraController.SetViewType(typeof(TrailerFirstPersonCombatView), true);
			
			Debug.Log("Smooth Trailer Camera enabled");
		}
		
		private void OnDisable()
		{
			_mainCamera.enabled = true;
			_camera.enabled = false;
			_cameraController.SetViewType(typeof(Combat), true);
			
			Debug.Log("Smooth Trailer Camera disabled");
		}
		
		public void Toggle()
		{
			enabled = !enabled;
		}

		public void ToggleHeadLocked()
		{
			// Switches between 0 and 2 smoothing steps; 0 is logged as head locked.
			_customView.SmoothHeadOffsetSteps = (_customView.SmoothHeadOffsetSteps > 0 ? 0 : 2);
			Debug.Log("Head locked = " + (_customView.SmoothHeadOffsetSteps > 0 ? "false" : "true"));
		}

		private void LateUpdate()
		{
			if (_mainCamera == null)
			{
				return;
			}
			
			_camera.cullingMask = _mainCamera.cullingMask;
			_camera.fieldOfView = _mainCamera.fieldOfView;

			// _posVelocity carries SmoothDamp's state from frame to frame; with a smooth time of 0
			// the camera copies the position directly.
			if (_positionSmoothTime > 0)
			{
				transform.position = Vector3.SmoothDamp(
					transform.position,
					_mainCamera.transform.position,
					ref _posVelocity,
					_positionSmoothTime
				);
			}
			else
			{
				transform.position = _mainCamera.transform.position;
			}
	
			// Damped rotation
			float t = 1f - Mathf.Exp(-_rotationSpeed * Time.deltaTime);
			// t = 1 - e^(-speed * dt) keeps the easing independent of frame rate: at speed 12 and
			// 1/60 s, t is about 0.18, so each frame closes about 18% of the remaining angle.
			transform.rotation = Quaternion.Slerp(
				transform.rotation,
				_mainCamera.transform.rotation,
				t
			);
		}
	}
}
