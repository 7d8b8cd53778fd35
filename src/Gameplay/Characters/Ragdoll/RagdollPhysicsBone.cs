/*
 * Pairs one physics rigidbody with one animated bone and moves poses between them in either
 * direction. SetActive turns the body from a kinematic, non-colliding follower into a simulated
 * body on the ragdoll layer. The Sync methods then either copy the animation onto the physics body
 * exactly, or ease the animation bone toward the physics pose, optionally expressed relative to
 * another bone. Initialize must run first because it caches the components that every other method
 * uses.
 */
using Fusion.Addons.Physics;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters.Ragdoll {
    [RequireComponent(typeof(NetworkRigidbody))]
    [RequireComponent(typeof(Rigidbody))]
    public class RagdollPhysicsBone : MonoBehaviour {
        [SerializeField] private Transform _animationBone;
        [SerializeField] private GameObject _collisionObject;

        private NetworkRigidbody _ragdollNetworkedBody;

        public Transform AnimationBone => _animationBone;
        public Rigidbody RagdollBody { get; private set; }

        public void Initialize(float maxDepenetrationVelocity, int solverIterations, int solverVelocityIterations, float maxAngularVelocity, float sleepThreshold) {
            RagdollBody = GetComponent<Rigidbody>();
            _ragdollNetworkedBody = GetComponent<NetworkRigidbody>();

            RagdollBody.maxDepenetrationVelocity = maxDepenetrationVelocity;
            RagdollBody.solverIterations = solverIterations;
            RagdollBody.solverVelocityIterations = solverVelocityIterations;
            RagdollBody.maxAngularVelocity = maxAngularVelocity;
            RagdollBody.sleepThreshold = sleepThreshold;
            // Rigidbody interpolation is off; any smoothing of the visible pose comes from the
            // eased Sync methods.
            RagdollBody.interpolation = RigidbodyInterpolation.None;
        }

        public void SetActive(bool active, int ragdollLayer, int originalLayer) {

            _ragdollNetworkedBody.enabled = active;
            SetLayer(active ? ragdollLayer : originalLayer);

            if (active) {
                // The body is snapped onto the current animated pose before it turns
                // non-kinematic, so the simulation starts where the character was drawn.
                _ragdollNetworkedBody.Teleport(_animationBone.position, _animationBone.rotation);
            }

            RagdollBody.isKinematic = !active;
            RagdollBody.useGravity = active;
            RagdollBody.detectCollisions = active;

            // Velocities are cleared when activating so the simulation starts from rest.
            if (active) {
                RagdollBody.angularVelocity = Vector3.zero;
                RagdollBody.linearVelocity = Vector3.zero;
            }
        }
        
        private void SetLayer(int layer) {
            _ragdollNetworkedBody.gameObject.layer = layer;
            if (_collisionObject != null) {
                _collisionObject.gameObject.layer = layer;
            }
        }

        public void SyncVisualExact() {
            _ragdollNetworkedBody.transform.position = _animationBone.position;
            _ragdollNetworkedBody.transform.rotation = _animationBone.rotation;
        }

        public void SyncVisualLerped(float positionLerpSpeed, float rotationLerpSpeed, float deltaTime) {
            // Frame-rate independent easing with t = 1 - e^(-speed*dt). For example, speed 20 and
            // dt 0.02 give t ≈ 1 - e^-0.4 ≈ 0.33. A speed of zero or less snaps with t = 1.
            var posT = positionLerpSpeed <= 0f ? 1f : 1f - Mathf.Exp(-positionLerpSpeed * deltaTime);
            var rotT = rotationLerpSpeed <= 0f ? 1f : 1f - Mathf.Exp(-rotationLerpSpeed * deltaTime);
            _animationBone.position = Vector3.Lerp(_animationBone.position, _ragdollNetworkedBody.transform.position, posT);
            _animationBone.rotation = Quaternion.Slerp(_animationBone.rotation, _ragdollNetworkedBody.transform.rotation, rotT);
        }

        public void SyncVisualRelativeToBone(RagdollPhysicsBone relativeBone, float positionLerpSpeed, float rotationLerpSpeed, float deltaTime) {
            // The anchor bone itself is skipped and keeps its animation pose.
            if (relativeBone == this) {
                return;
            }

            var relativeAnimPos = relativeBone.AnimationBone.position;
            var relativeAnimRot = relativeBone.AnimationBone.rotation;
            
            // Offset is taken in the anchor's local space, so the anchor's rotation turns both the
            // relative rotation and the position offset.
            var ragdollOffsetPos = Quaternion.Inverse(relativeBone.RagdollBody.rotation) * (RagdollBody.position - relativeBone.RagdollBody.position);
            var ragdollRelativeRot = Quaternion.Inverse(relativeBone.RagdollBody.rotation) * RagdollBody.rotation;
            // The physics offset from the anchor is reapplied around the anchor's animated pose,
            // so the body keeps its simulated shape but sits where the animation puts the anchor.
            var targetPos = relativeAnimPos + relativeAnimRot * ragdollOffsetPos;
            var targetRot = relativeBone.AnimationBone.rotation * ragdollRelativeRot;

            var posT = positionLerpSpeed <= 0f ? 1f : 1f - Mathf.Exp(-positionLerpSpeed * deltaTime);
            var rotT = rotationLerpSpeed <= 0f ? 1f : 1f - Mathf.Exp(-rotationLerpSpeed * deltaTime);
            _animationBone.position = Vector3.Lerp(_animationBone.position, targetPos, posT);
            _animationBone.rotation = Quaternion.Slerp(_animationBone.rotation, targetRot, rotT);

            // Moving this bone in world space also moves the anchor's animation bone if that bone
            // is in this bone's hierarchy, so the anchor's saved pose is written back.
            relativeBone.AnimationBone.position = relativeAnimPos;
            relativeBone.AnimationBone.rotation = relativeAnimRot;
        }
    }
}
