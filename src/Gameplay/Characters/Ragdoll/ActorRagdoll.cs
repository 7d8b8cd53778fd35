/*
 * Switches an actor between animation and ragdoll physics, and each frame copies poses between the
 * animator's bones and the physics bones. While the animator runs, the physics bones follow the
 * animation exactly. While ragdolling, the animation bones are eased toward the physics pose,
 * either freely or relative to the item bone when the body is held as an item. An activation
 * requested before Fusion has spawned the object is remembered and applied in AfterSpawned.
 */
using Fusion;
using Fusion.Addons.Physics;
using Bralezo.Scripts.Gameplay.Inventory;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters.Ragdoll {
    // Drives the two-way kinematic–physics sync between the animator rig and a set of physics bones for ragdoll simulation
    [RequireComponent(typeof(Item))]
    public class ActorRagdoll : NetworkBehaviour, IAfterSpawned {
        [SerializeField, Min(0)] private float _maxDepenetrationVelocity = 3f;
        [SerializeField, Min(1)] private int _solverIterations = 12;
        [SerializeField, Min(1)] private int _solverVelocityIterations = 4;
        [SerializeField, Min(0)] private float _maxAngularVelocity = 15f;
        [SerializeField, Min(0)] private float _sleepThreshold = 0.01f;
        [SerializeField] private int _ragdollLayer; // Layer assigned to ragdoll bone objects while simulating
        [SerializeField, Min(0)] private float _ragdollVisualPositionLerpSpeed = 20f;
        [SerializeField, Min(0)] private float _ragdollVisualRotationLerpSpeed = 20f;
        [SerializeField] private RagdollPhysicsBone _ragdollTransformBone;
        [SerializeField] private RagdollPhysicsBone _ragdollItemBone;

        private bool _hasSpawned;
        private bool _isActive;
        private int _originalLayer;
        private Animator _characterAnimator;
        private RagdollPhysicsBone[] _bones;
        private Item _item;
        
        public bool IsActive => _isActive;
        public Transform RagdollTransform => _ragdollTransformBone.transform;

        /// <summary>
        /// Physics settings are pushed into every bone, including bones under inactive children,
        /// before any activation can occur.
        /// </summary>
        private void Awake() {
            _originalLayer = gameObject.layer;
            _characterAnimator = GetComponentInParent<Animator>();
            _item = GetComponent<Item>();
            _bones = GetComponentsInChildren<RagdollPhysicsBone>(true);
            foreach (var ragdollPhysicsBone in _bones) {
                ragdollPhysicsBone.Initialize(_maxDepenetrationVelocity, _solverIterations, _solverVelocityIterations, _maxAngularVelocity, _sleepThreshold);
            }
        }
        
        public void AfterSpawned() {
            _hasSpawned = true;
            SetRagdollActive(_isActive);
        }

        /// <summary>
        /// The request is stored even before spawn so AfterSpawned can replay it. The animator is
        /// disabled during ragdoll so it stops writing the bones that physics now drives.
        /// </summary>
        public void SetRagdollActive(bool active) {
            _isActive = active;

            if (!_hasSpawned) {
                return;
            }
            
            _characterAnimator.enabled = !active;

            foreach (var ragdollPhysicsBone in _bones) {
                ragdollPhysicsBone.SetActive(active, _ragdollLayer, _originalLayer);
            }
        }

        public void LateUpdate() {
            // Uses the runner's network delta when a runner exists, otherwise the frame delta.
            var deltaTime = Runner != null ? Runner.DeltaTime : Time.deltaTime;
            
            // The animator's enabled flag, not _isActive, chooses the sync direction. Before spawn
            // the animator keeps its state, so an unspawned ragdoll still follows the animation.
            if (_characterAnimator.enabled) {
                foreach (var ragdollPhysicsBone in _bones) {
                    ragdollPhysicsBone.SyncVisualExact();
                }
            } else if (_item.IsHeld) {
                foreach (var ragdollPhysicsBone in _bones) {
                    ragdollPhysicsBone.SyncVisualRelativeToBone(_ragdollItemBone, _ragdollVisualPositionLerpSpeed, _ragdollVisualRotationLerpSpeed, deltaTime);
                }
            } else {
                foreach (var ragdollPhysicsBone in _bones) {
                    ragdollPhysicsBone.SyncVisualLerped(_ragdollVisualPositionLerpSpeed, _ragdollVisualRotationLerpSpeed, deltaTime);
                }
            }
        }
    }
}
