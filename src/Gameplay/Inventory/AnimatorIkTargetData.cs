/*
 * Stores one IK goal's weight and target, either as a live Transform or as a pose frozen relative
 * to a parent Transform.
 */
using Bralezo.Scripts.Utils.Extensions;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Inventory
{
    public class AnimatorIkTargetData
    {
        private Transform _targetTransform;
        private Transform _parentTransform;
        private Vector3 _localTargetPosition;
        private Quaternion _localTargetRotation;

        /// <summary>
        /// Resolution order: the live target first, then the frozen local pose mapped through the
        /// parent, then the world origin.
        /// </summary>
        public Vector3 TargetPosition => _targetTransform != null ? _targetTransform.position : _parentTransform != null ? _parentTransform.TransformPoint(_localTargetPosition) : Vector3.zero;
        public Quaternion TargetRotation => _targetTransform != null ? _targetTransform.rotation : _parentTransform != null ? _parentTransform.rotation * _localTargetRotation : Quaternion.identity;
        public float Weight { get; set; }

        public void FreezeTargetTransformLocally(Transform parentTransform)
        {
            // With no live target there is nothing to freeze, so a second freeze keeps the first
            // frozen pose.
            if (_targetTransform == null)
                return;

            _parentTransform = parentTransform;
            _localTargetPosition = _parentTransform.InverseTransformPoint(_targetTransform.position);
            _localTargetRotation = Quaternion.Inverse(_parentTransform.rotation) * _targetTransform.rotation;
            // Clearing the live target makes the getters fall through to the frozen pose.
            _targetTransform = null;
        }

        public void SetTargetTransform(Transform targetTransform)
        {
            // Setting a new target discards any frozen pose.
            _parentTransform = null;
            _localTargetPosition = Vector3.zero;
            _localTargetRotation = default;
            _targetTransform = targetTransform;
        }
    }
}
