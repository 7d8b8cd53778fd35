/*
 * Turns a character's two eyes toward a world point each frame, in LateUpdate after animation has
 * run. A Transform override wins over the plain point. Each eye records its local rotation when
 * enabled and turns toward the target at a capped angular speed. It is then clamped to yaw and
 * pitch limits measured from that recorded rest pose, and restored to that pose when disabled.
 */
using System;
using UnityEngine;

namespace Bralezo.Scripts.CharacterController
{
    public class EyesLookAt : MonoBehaviour
    {
        [SerializeField] private EyeTransform _leftEye;
        [SerializeField] private EyeTransform _rightEye;
        /// <summary>
        /// Degrees per second, passed to Quaternion.RotateTowards as speed times Time.deltaTime. At
        /// 180 and 60 fps an eye turns at most 3 degrees per frame.
        /// </summary>
        [SerializeField] private float _eyeRotationSpeed = 180f;

        public Vector3 LookAtPoint { get; set; }
        public Transform LookAtOverride { get; set; }

        private void OnEnable()
        {
            _leftEye.Enable();
            _rightEye.Enable();
        }

        private void OnDisable()
        {
            _leftEye.Disable();
            _rightEye.Disable();
        }

        private void LateUpdate() => UpdateEyes();

        private void UpdateEyes()
        {
            // Unity's overloaded null check also treats a destroyed override Transform as null, so
            // LookAtPoint is used in that case.
            var lookAtTarget = LookAtOverride != null ? LookAtOverride.position : LookAtPoint;

            _leftEye.LookAt(lookAtTarget, _eyeRotationSpeed);
            _rightEye.LookAt(lookAtTarget, _eyeRotationSpeed);
        }

        [Serializable]
        private class EyeTransform
        {
            public Transform Transform;
            /// <summary>
            /// Limits in degrees relative to the rest rotation, with x as the minimum and y as the
            /// maximum.
            /// </summary>
            [SerializeField] private Vector2 _yawLimits = new(-15f, 35f);
            [SerializeField] private Vector2 _pitchLimits = new(-20f, 20f);

            private Quaternion _initialLocalRotation;

            /// <summary>
            /// Must run before LookAt, because both clamping and Disable rely on the rotation
            /// recorded here.
            /// </summary>
            public void Enable() => _initialLocalRotation = Transform.localRotation;
            public void Disable() => Transform.localRotation = _initialLocalRotation;

            public void LookAt(Vector3 target, float eyeRotationSpeed)
            {
                var worldLookRotation = Quaternion.LookRotation((target - Transform.position).normalized);

                Transform.rotation = Quaternion.RotateTowards(
                    Transform.rotation,
                    worldLookRotation,
                    eyeRotationSpeed * Time.deltaTime
                );

                ClampTransformRotation();
            }

            private void ClampTransformRotation()
            {
                // Expresses the current rotation relative to the rest pose, so the limits apply in
                // the eye's own frame. Roll is then discarded.
                var localRotation = Quaternion.Inverse(_initialLocalRotation) * Transform.localRotation;
                var eulerAngles = localRotation.eulerAngles;

                eulerAngles.x = NormalizeAngle(eulerAngles.x);
                eulerAngles.y = NormalizeAngle(eulerAngles.y);
                eulerAngles.z = 0f;

                eulerAngles.x = Mathf.Clamp(eulerAngles.x, _pitchLimits.x, _pitchLimits.y);
                eulerAngles.y = Mathf.Clamp(eulerAngles.y, _yawLimits.x, _yawLimits.y);

                Transform.localRotation = _initialLocalRotation * Quaternion.Euler(eulerAngles);
            }

            /// <summary>
            /// eulerAngles come back in the 0 to 360 range, so 350 becomes -10 and can meet
            /// negative limits. Values up to 180 pass through unchanged.
            /// </summary>
            private static float NormalizeAngle(float angle)
            {
                if (angle > 180f)
                    angle -= 360f;

                return angle;
            }
        }
    }
}
