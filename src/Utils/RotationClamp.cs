/*
 * Limits how far the object's local rotation may stray from its rotation at Awake. Each frame,
 * after most scripts have run, it clamps pitch and yaw and discards roll.
 */
using UnityEngine;

namespace Bralezo.Scripts.Utils
{
    [DefaultExecutionOrder(1000)]
    public class RotationClamp : MonoBehaviour
    {
        [SerializeField] 
        private Vector2 _yawLimits = new Vector2(-15f, 35f);
        [SerializeField] 
        private Vector2 _pitchLimits = new Vector2(-20f, 20f);

        private Quaternion _initialLocalRotation;

        void Awake()
        {
            _initialLocalRotation = transform.localRotation;
        }

        void LateUpdate()
        {
            Quaternion deltaRotation = Quaternion.Inverse(_initialLocalRotation) * transform.localRotation;

            Vector3 euler = deltaRotation.eulerAngles;

            // Euler angles come back in the range 0 to 360, so values above 180 become negative.
            // For example, 350 becomes -10, which the default pitch limits of -20 to 20 let
            // through.
            euler.x = NormalizeAngle(euler.x);
            euler.y = NormalizeAngle(euler.y);
            euler.z = 0f;

            euler.x = Mathf.Clamp(euler.x, _pitchLimits.x, _pitchLimits.y);
            euler.y = Mathf.Clamp(euler.y, _yawLimits.x, _yawLimits.y);

            // Reapplied on top of the starting rotation, so the limits are offsets from it.
            transform.localRotation = _initialLocalRotation * Quaternion.Euler(euler);
        }

        static float NormalizeAngle(float angle)
        {
            if (angle > 180f) angle -= 360f;
            return angle;
        }
    }
}
