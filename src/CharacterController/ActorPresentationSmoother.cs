/*
 * Moves a visual transform late in the frame so it trails a physics root smoothly instead of
 * copying it. LateUpdate lets the moving platform tracker adjust the visual pose, then eases
 * position with SmoothDamp and rotation with a slerp that depends on elapsed time. Large gaps, the
 * first frame and enabling snap straight to the physics pose instead.
 */
using Fusion;
using Bralezo.Scripts.CharacterController.MovingPlatform;
using UnityEngine;

namespace Bralezo.Scripts.CharacterController
{
    [DefaultExecutionOrder(+1000)]
    [DisallowMultipleComponent]
    public sealed class ActorPresentationSmoother : ActorNetworkComponent
    {
        [SerializeField, Min(0f)] private float _positionSmoothTime = 0.06f;
        [SerializeField, Min(0f)] private float _rotationSmoothSpeed = 20f;
        [SerializeField, Min(0.01f)] private float _teleportDistance = 1f;
        [SerializeField] private Transform _physicsRoot;
        
        private readonly ActorMovingPlatformTracker _movingPlatformTracker = new();
        private Vector3 _positionVelocity;
        private Vector3 _presentationPosition;
        private Quaternion _presentationRotation;
        private bool _isInitialized;

        private void OnEnable()
        {
            SnapToPhysics();
        }

        private void LateUpdate()
        {
            if (_physicsRoot == null)
            {
                return;
            }

            Vector3 targetPosition = _physicsRoot.position;

            // A gap larger than _teleportDistance (1 by default), such as a 1.2 jump, snaps
            // instead of sliding, and the snap zeroes the velocity.
            if (!_isInitialized || Vector3.Distance(_presentationPosition, targetPosition) > _teleportDistance)
            {
                SnapToPhysics();
                return;
            }

            // The tracker may shift the visual pose and velocity before they are smoothed toward
            // the target.
            _movingPlatformTracker.ApplyPlatformDelta(Actor,
                _presentationPosition, _presentationRotation,
                out _presentationPosition, out _presentationRotation,
                ref _positionVelocity);
            
            _presentationPosition = Vector3.SmoothDamp(
                _presentationPosition,
                targetPosition,
                ref _positionVelocity,
                _positionSmoothTime);

            // The blend depends on elapsed time rather than frame count: at 20 and a 1/60 s frame,
            // 1 - e^(-1/3) is about 0.28 of the remaining turn per frame.
            float blend = 1f - Mathf.Exp(-_rotationSmoothSpeed * Time.deltaTime);
            _presentationRotation = Quaternion.Slerp(_presentationRotation, _physicsRoot.rotation, blend);

            transform.SetPositionAndRotation(_presentationPosition, _presentationRotation);
        }

        private void SnapToPhysics()
        {
            if (_physicsRoot == null)
            {
                return;
            }

            _presentationPosition = _physicsRoot.position;
            _presentationRotation = _physicsRoot.rotation;
            transform.SetPositionAndRotation(
                _presentationPosition,
                _presentationRotation);

            // Zeroing the velocity stops SmoothDamp from carrying motion across the snap.
            _positionVelocity = Vector3.zero;
            _isInitialized = true;
        }
    }
}
