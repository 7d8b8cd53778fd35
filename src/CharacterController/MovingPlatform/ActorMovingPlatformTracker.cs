/*
 * Carries an actor along with the moving platform under it. Each call asks the KCC for the current
 * platform. If the actor was already on a platform at the previous call, the platform's rotation
 * and movement since then are applied to the given pose and to the smoothing velocity. On first
 * contact the pose passes through unchanged. The platform's pose is then stored for the next call,
 * so the method is expected to run once per step.
 */
using UnityEngine;

namespace Bralezo.Scripts.CharacterController.MovingPlatform
{
    public class ActorMovingPlatformTracker
    {
        private Vector3 _lastPlatformPosition;
        private Quaternion _lastPlatformRotation;
        private IMovingPlatform _currentPlatform;
        private bool _onPlatform;

        public void ApplyPlatformDelta(ActorController actor, Transform target, ref Vector3 smoothingVelocity)
        {
            // Convenience overload: computes the carried pose and writes it straight back onto the
            // transform.
            ApplyPlatformDelta(
                actor,
                target.position, target.rotation,
                out var position, out var rotation,
                ref smoothingVelocity);

            target.position = position;
            target.rotation = rotation;
        }

        public void ApplyPlatformDelta(
            ActorController actor, Vector3 position, Quaternion rotation,
            out Vector3 modifiedPosition, out Quaternion modifiedRotation, ref Vector3 smoothingVelocity)
        {
            // A null result means no platform. _onPlatform is then reset, so the next contact
            // starts fresh instead of applying a delta against an old pose.
            _currentPlatform = actor.KCC.GetInteraction<IMovingPlatform>();

            if (_currentPlatform == null)
            {
                _onPlatform = false;

                modifiedPosition = position;
                modifiedRotation = rotation;
                return;
            }

            if (_onPlatform)
            {
                // Example: the platform yawed +90° since the last call and the actor was offset
                // (1,0,0) from its old position. The offset becomes (0,0,-1), which is then added
                // to the platform's new position.
                var rotationDelta = _currentPlatform.Transform.rotation * Quaternion.Inverse(_lastPlatformRotation);

                // rotate the character's position around the pivot
                modifiedPosition = _currentPlatform.Transform.position + rotationDelta * (position - _lastPlatformPosition);

                // rotate movement direction with platform, essentially rotating the character itself
                modifiedRotation = rotationDelta * rotation;

                // rotate smoothing velocity as well, so the character moves in the same direction
                smoothingVelocity = rotationDelta * smoothingVelocity;
            }
            else
            {
                modifiedPosition = position;
                modifiedRotation = rotation;
            }

            // Stored after use, so the next call measures movement since this one.
            _lastPlatformPosition = _currentPlatform.Transform.position;
            _lastPlatformRotation = _currentPlatform.Transform.rotation;

            _onPlatform = true;
        }
    }
}
