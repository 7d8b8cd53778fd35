/*
 * Each network tick casts a short ray down under the item to find an IMovingPlatform. While the
 * item rests on one and is not held, it is parented to the platform and the NetworkRigidbody syncs
 * that parent; otherwise it is unparented and parent sync is turned off. Both reparentings keep
 * the world pose. The execution order of -100 is set on this component.
 */
using Fusion;
using Bralezo.Scripts.CharacterController.MovingPlatform;
using Bralezo.Scripts.Utils.Configuration;
using Bralezo.Scripts.Utils.Extensions;
using UnityEngine;
using UnityEngine.Serialization;

namespace Bralezo.Scripts.Gameplay.Inventory
{
    [DefaultExecutionOrder(-100)]
    public class ItemPlatformProcessor : ItemNetworkComponent
    {
        [SerializeField] [FormerlySerializedAs("platformLayer")]
        private LayerMaskVariable _platformLayerMask;
        
        private IMovingPlatform CurrentPlatform { get; set; }

        public override void FixedUpdateNetwork()
        {
            DetectPlatform();

            if (CurrentPlatform == null || Item.IsHeld)
            {
                Item.transform.SetParent(null, true);
                Item.NetworkedRigidbody.SyncParent = false;
                return;
            }

            if (CurrentPlatform != null && !Item.IsHeld)
            {
                Item.transform.SetParent(CurrentPlatform.Transform, true);
                Item.NetworkedRigidbody.SyncParent = true;
            }
        }

        void DetectPlatform()
        {
            // The ray starts 0.25 above the rigidbody and is 0.5 long, so it reaches 0.25 below
            // the item's position. Trigger colliders are ignored.
            const float rayLength = 0.5f;
            
            PhysicsScene physicsScene = Runner.GetPhysicsScene();
            Vector3 position = Item.RigidBody.position + Vector3.up * 0.25f;

            if (physicsScene.Raycast(position, Vector3.down, out RaycastHit raycastHit, rayLength, _platformLayerMask.Value, QueryTriggerInteraction.Ignore) &&
                raycastHit.collider.TryGetComponentInParent(out IMovingPlatform movingPlatform))
            {
                CurrentPlatform = movingPlatform;
                return;
            }

            CurrentPlatform = null;
        }
    }
}
