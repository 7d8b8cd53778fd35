/*
 * Keeps the assigned camera's field of view equal to the runtime CameraFieldOfView setting,
 * subscribing while enabled and writing each reported value straight to the camera.
 */
using Bralezo.Scripts.GameSettings;
using UnityEngine;

namespace Bralezo.Scripts.CharacterController.PlayerCamera
{
	public class PlayerCameraFieldOfView : MonoBehaviour
	{
		[SerializeField]
		private Camera _camera;

		private void OnEnable()
		{
			LocalGameSettings.RuntimeSettings.CameraFieldOfView.Subscribe(OnCameraFieldOfViewChanged, true);
		}

		private void OnDisable()
		{
			LocalGameSettings.RuntimeSettings.CameraFieldOfView.Unsubscribe(OnCameraFieldOfViewChanged);
		}

		private void OnCameraFieldOfViewChanged(float fov)
		{
			_camera.fieldOfView = fov;
		}
	}
}
