/*
 * Moves a kinematic platform along a back-and-forth path, with optional spin. The pose is computed
 * only from the network tick, so peers simulating the same tick arrive at the same pose without
 * syncing it.
 */
using Fusion;
using Fusion.Addons.KCC;
using Bralezo.Scripts.Utils;
using UnityEngine;

namespace Bralezo.Scripts.CharacterController.MovingPlatform
{
    /// <summary>
    /// A negative order makes Unity call this component's callbacks before components with higher
    /// order values.
    /// </summary>
    [DefaultExecutionOrder(-410)]
    public class MovingPlatform : NetworkKCCProcessor, IMovingPlatform
    {
        [SerializeField] private Rigidbody _rigidbody;
        public Vector3 MoveOffset = new Vector3(0, 0, 5);
        public float Duration = 3f;

        NetworkObject IPlatform.Object => Object;
        private Vector3 _startPosition;

        [SerializeField] private bool _rotate;
        [SerializeField] private Vector3 _rotationSpeed;
        private Quaternion _startRotation;

        private void Awake()
        {
            _startPosition = transform.position;
            _startRotation = transform.rotation;
        }

        public override void Spawned()
        {
            // Marks the object as simulated so FixedUpdateNetwork runs on this peer as well.
            Runner.SetIsSimulated(Object, true);
            _rigidbody.isKinematic = true;
            _rigidbody.useGravity = false;
            _rigidbody.interpolation = RigidbodyInterpolation.None;
        }

        public override void FixedUpdateNetwork()
        {
            var time = Runner.Tick * Runner.DeltaTime;
            // Example: with Duration 3 and time 4.5, the input is 1.5 and PingPong returns 0.5, so
            // the platform is halfway on its way back.
            var partial = Mathf.PingPong(time / Duration, 1.0f);
            var targetPosition = _startPosition + MoveOffset * partial;
            var targetRotation = _startRotation;
            if (_rotate)
            {
                // _rotationSpeed is applied per axis and multiplied by total time, so the angle
                // keeps growing rather than ping-ponging.
                targetRotation = _startRotation * Quaternion.Euler(_rotationSpeed * time);
            }

            // Both the body and the transform are set, so physics queries and rendering see the
            // same pose this tick.
            _rigidbody.position = targetPosition;
            _rigidbody.rotation = targetRotation;
            transform.position = targetPosition;
            transform.rotation = targetRotation;
        }
    }
}
