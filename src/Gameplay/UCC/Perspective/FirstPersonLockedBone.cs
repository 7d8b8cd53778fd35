/*
 * Damps how far animation moves a bone away from its rest pose. Awake records the local position
 * and rotation as the rest pose and disables the component, and FirstPersonModel later enables it.
 * From then on, each LateUpdate scales the per-axis offset from rest by the position and rotation
 * multipliers.
 */
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.UCC.Perspective
{
    public class FirstPersonLockedBone : MonoBehaviour
    {
        /// <summary>
        /// Per-axis scale of the offset from rest: 0 pins that axis at rest, 1 leaves the animation
        /// untouched, and 0.5 halves it.
        /// </summary>
        [SerializeField] private Vector3 _positionMultiplier = Vector3.zero;
        [SerializeField] private Vector3 _rotationMultiplier = Vector3.zero;

        private Vector3 _originalLocalPosition;
        private Vector3 _originalLocalEulerRotation;

        private void Awake()
        {
            _originalLocalPosition = transform.localPosition;
            _originalLocalEulerRotation = transform.localRotation.eulerAngles;
        
            // Stays off until enabled from outside, so the bone is left alone until the
            // first-person setup runs.
            enabled = false;
        }
    
        /// <summary>
        /// Runs after animation has written the pose. It relies on the animation rewriting this
        /// bone every frame; otherwise the already-scaled offset would be scaled again on the next
        /// frame.
        /// </summary>
        private void LateUpdate()
        {
            ApplyPositionWeight();
            ApplyRotationWeight();
        }
    
        private void ApplyPositionWeight()
        {
            var currentOffset = transform.localPosition - _originalLocalPosition;
            
            var multipliedOffset = new Vector3(currentOffset.x * _positionMultiplier.x,
                                               currentOffset.y * _positionMultiplier.y,
                                               currentOffset.z * _positionMultiplier.z);
            
            // For example, rest y 1.0, animated y 1.4 and multiplier 0.5: the offset of 0.4
            // becomes 0.2, giving y 1.2.
            transform.localPosition = _originalLocalPosition + multipliedOffset;
        }

        private void ApplyRotationWeight()
        {
            var currentRotation = transform.localRotation.eulerAngles;

            // DeltaAngle gives the signed shortest difference, so a rest angle of 350 and a
            // current angle of 10 give an offset of 20 rather than -340.
            var currentOffset = new Vector3(Mathf.DeltaAngle(_originalLocalEulerRotation.x, currentRotation.x),
                                            Mathf.DeltaAngle(_originalLocalEulerRotation.y, currentRotation.y),
                                            Mathf.DeltaAngle(_originalLocalEulerRotation.z, currentRotation.z));
            
            var multipliedOffset = new Vector3(currentOffset.x * _rotationMultiplier.x,
                                               currentOffset.y * _rotationMultiplier.y,
                                               currentOffset.z * _rotationMultiplier.z);

            var multipliedRotation = _originalLocalEulerRotation + multipliedOffset;

            transform.localRotation = Quaternion.Euler(multipliedRotation);
        }
    }
}
