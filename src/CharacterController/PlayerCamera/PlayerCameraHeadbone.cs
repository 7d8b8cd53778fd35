/*
 * Adds a small head-bob to the camera by following the player model's head bone. A config asset
 * holds the per-axis influence, a position cap and per-axis smoothing times, and an empty marker
 * component tags the head bone. After SetCameraTarget finds the bone and the model's Animator and
 * records a neutral baseline, the influencer compares the bone with that baseline each Update. It
 * scales and smooths the difference per axis and writes the result as its own local pose. It does
 * nothing while the HeadBobEnabled setting is off.
 */
using Bralezo.Scripts.GameSettings;
using UnityEngine;

namespace Bralezo.Scripts.CharacterController.PlayerCamera
{
	[CreateAssetMenu(fileName = "PlayerCameraHeadboneInfluenceConfig", menuName = "Bralezo/Characters/HeadboneInfluenceConfig")]
	public class PlayerCameraHeadboneInfluenceConfig : ScriptableObject
	{
		[SerializeField] public Vector3 PositionInfluence;
		[SerializeField] public Vector3 RotationInfluence;
		[SerializeField] public Vector3 MaxPositionDelta = Vector3.one * 0.2f;
		[SerializeField] public Vector3 PositionSmoothTime = new(0.03f, 0.03f, 0.03f);
		[SerializeField] public Vector3 RotationSmoothTime = new(0.03f, 0.03f, 0.03f);
	}

	/// <summary>
	/// Empty marker: SetCameraTarget treats the first one found under the target's root as the head
	/// bone.
	/// </summary>
	public class PlayerCameraHeadboneInfluenceSource : MonoBehaviour 
	{

	}

	public class PlayerCameraHeadboneInfluencer : MonoBehaviour
	{

		[SerializeField] private PlayerCameraHeadboneInfluenceConfig _defaultConfig;

		private Transform _headBone;
		private Transform _modelRoot;

		private Vector3 _originalPosition;
		private Quaternion _originalRotation;

		private Vector3 _baseHeadLocalPos;
		private Quaternion _baseHeadLocalRot;

		private Vector3 _smoothedLocalPosition;
		private Vector3 _smoothedRotationDelta;
		private Vector3 _positionVelocity;
		private Vector3 _rotationVelocity;

		private bool _isInitialized;
		private PlayerCameraTarget _cameraTarget;
		private bool ImmersiveCamOn => LocalGameSettings.RuntimeSettings.HeadBobEnabled.Value;
		public PlayerCameraHeadboneInfluenceConfig CustomConfig { get; set; }

		/// <summary>
		/// CustomConfig, when set, replaces the default asset. It is read each Update, so a swap
		/// takes effect at once.
		/// </summary>
		private PlayerCameraHeadboneInfluenceConfig Config => CustomConfig ?? _defaultConfig;

		/// <summary>
		/// Resets to zero position and identity rotation, not to the saved original pose.
		/// </summary>
		private void OnDisable()
		{
			transform.localPosition = Vector3.zero;
			transform.localRotation = Quaternion.identity;
		}

		/// <summary>
		/// Searches the whole hierarchy under the target's root. The head pose at this moment
		/// becomes the neutral baseline for all later deltas.
		/// </summary>
		public void SetCameraTarget(PlayerCameraTarget cameraTarget)
		{
			_cameraTarget = cameraTarget;
			
			_headBone = _cameraTarget.transform.root.GetComponentInChildren<PlayerCameraHeadboneInfluenceSource>().transform;
			_modelRoot = _cameraTarget.transform.root.GetComponentInChildren<Animator>().transform;
			
			TryInitializeBaseline();
		}

		private void TryInitializeBaseline()
		{
			if (_headBone == null || _modelRoot == null)
				return;

			_originalPosition = transform.localPosition;
			_originalRotation = transform.localRotation;

			// Position is measured in the camera target's space and rotation relative to the model
			// root, so moving or turning the whole character adds no delta.
			_baseHeadLocalPos = _cameraTarget.transform.InverseTransformPoint(_headBone.position);
			_baseHeadLocalRot = Quaternion.Inverse(_modelRoot.rotation) * _headBone.rotation;

			_smoothedLocalPosition = _originalPosition;
			_smoothedRotationDelta = Vector3.zero;
			_positionVelocity = Vector3.zero;
			_rotationVelocity = Vector3.zero;

			_isInitialized = true;
		}

		private void Update()
		{
			if (!ImmersiveCamOn)
				return;
			
			if (_headBone == null || _modelRoot == null || !_isInitialized)
				return;

			// 1) Desired local position delta from headbone
			var localHeadPos = _cameraTarget.transform.InverseTransformPoint(_headBone.position);
			var headMovementDelta = localHeadPos - _baseHeadLocalPos;

			// Scales per axis: a head drop of 0.04 with a Y influence of 0.5 moves the camera 0.02
			// down. No axis may then exceed its MaxPositionDelta component.
			var desiredLocalPos = _originalPosition + Vector3.Scale(headMovementDelta, Config.PositionInfluence);
			desiredLocalPos = Vector3.Min(desiredLocalPos, Config.MaxPositionDelta);

			// 2) Desired local rotation delta from headbone
			var localRot = Quaternion.Inverse(_modelRoot.rotation) * _headBone.rotation;
			var localDeltaRot = Quaternion.Inverse(_baseHeadLocalRot) * localRot;
			var localDeltaEuler = localDeltaRot.eulerAngles;

			// Euler angles come back in 0..360; DeltaAngle maps e.g. 350 to -10, so scaling and
			// smoothing work on signed offsets.
			var wrappedRotationDelta = new Vector3(
				Mathf.DeltaAngle(0f, localDeltaEuler.x),
				Mathf.DeltaAngle(0f, localDeltaEuler.y),
				Mathf.DeltaAngle(0f, localDeltaEuler.z)
			);

			var desiredRotDelta = new Vector3(
				wrappedRotationDelta.x * Config.RotationInfluence.x,
				wrappedRotationDelta.y * Config.RotationInfluence.y,
				wrappedRotationDelta.z * Config.RotationInfluence.z
			);

			// 3) Per-axis smoothing
			_smoothedLocalPosition.x = Smooth(_smoothedLocalPosition.x, desiredLocalPos.x, ref _positionVelocity.x, Config.PositionSmoothTime.x);
			_smoothedLocalPosition.y = Smooth(_smoothedLocalPosition.y, desiredLocalPos.y, ref _positionVelocity.y, Config.PositionSmoothTime.y);
			_smoothedLocalPosition.z = Smooth(_smoothedLocalPosition.z, desiredLocalPos.z, ref _positionVelocity.z, Config.PositionSmoothTime.z);

			_smoothedRotationDelta.x = SmoothAngle(_smoothedRotationDelta.x, desiredRotDelta.x, ref _rotationVelocity.x, Config.RotationSmoothTime.x);
			_smoothedRotationDelta.y = SmoothAngle(_smoothedRotationDelta.y, desiredRotDelta.y, ref _rotationVelocity.y, Config.RotationSmoothTime.y);
			_smoothedRotationDelta.z = SmoothAngle(_smoothedRotationDelta.z, desiredRotDelta.z, ref _rotationVelocity.z, Config.RotationSmoothTime.z);

			// 4) Apply
			transform.localPosition = _smoothedLocalPosition;
			// The smoothed rotation offset is applied on top of the original local rotation.
			transform.localRotation = _originalRotation * Quaternion.Euler(_smoothedRotationDelta);
		}

		/// <summary>
		/// A smooth time of zero or less snaps to the target and clears the velocity, so smoothing
		/// that is turned back on later starts from rest.
		/// </summary>
		private static float Smooth(float current, float target, ref float velocity, float smoothTime)
		{
			if (smoothTime <= 0f)
			{
				velocity = 0f;
				return target;
			}
			return Mathf.SmoothDamp(current, target, ref velocity, smoothTime);
		}

		/// <summary>
		/// Same as Smooth, but SmoothDampAngle takes the shortest way around 360 degrees.
		/// </summary>
		private static float SmoothAngle(float current, float target, ref float velocity, float smoothTime)
		{
			if (smoothTime <= 0f)
			{
				velocity = 0f;
				return target;
			}
			return Mathf.SmoothDampAngle(current, target, ref velocity, smoothTime);
		}
	}
}
