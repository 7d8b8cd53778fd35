/*
 * Makes this networked kinematic body mirror another transform, so characters can ride it as a
 * platform. On spawn it can push its networked pose onto the followed transform. After that, the
 * state authority copies the followed pose into this object every tick, and every peer snaps to it
 * again in LateUpdate each frame.
 */
using Fusion;
using Fusion.Addons.KCC;
using Bralezo.Scripts.Utils;
using UnityEngine;


namespace Bralezo.Scripts.CharacterController.MovingPlatform
{
    [RequireComponent(typeof(Rigidbody))]
    public class MovingPlatformFollower : NetworkKCCProcessor, IMovingPlatform
    {
        [SerializeField] private Transform _transformToFollow;

        [Tooltip("Set the target transforms position & rotation to the networked values when spawning.")]
        [SerializeField]
        private bool _setTransformOnSpawn = true;

        NetworkObject IPlatform.Object => Object;

        private Rigidbody _rigidbody;

        private void Awake()
        {
            _rigidbody = GetComponent<Rigidbody>();
        }

        public override void Spawned()
        {
            _rigidbody.isKinematic = true;
            _rigidbody.useGravity = false;
            _rigidbody.interpolation = RigidbodyInterpolation.None;
            // Aligns the body with the spawn pose before any following begins.
            _rigidbody.position = transform.position;
            _rigidbody.rotation = transform.rotation;
            if (_setTransformOnSpawn)
            {
                // The copy runs the other way here: the networked pose is written onto the
                // followed transform.
                _transformToFollow.position = transform.position;
                _transformToFollow.rotation = transform.rotation;
            }
        }

        public override void FixedUpdateNetwork()
        {
            // Only the state authority writes the networked pose during simulation.
            if (!Object.HasStateAuthority) return;
            transform.position = _transformToFollow.position;
            transform.rotation = _transformToFollow.rotation;
            _rigidbody.position = transform.position;
            _rigidbody.rotation = transform.rotation;
        }

        private void LateUpdate()
        {
            // Runs on every peer, including those without authority, so this object and its body
            // match the followed transform in each rendered frame.
            transform.position = _transformToFollow.position;
            transform.rotation = _transformToFollow.rotation;
            _rigidbody.position = transform.position;
            _rigidbody.rotation = transform.rotation;
        }
    }
}
