/*
 * Exposes a networked item as a suspicious object. Its profile set, approach distance and
 * detection range come from the item's data, and NPCs approach the item's networked rigidbody
 * position.
 */
using Fusion;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.Gameplay.Inventory;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters.Brain.Suspicion
{
    public class SuspiciousItem : ItemNetworkComponent, ISuspiciousObject
    {
        public bool IsSpawned => IsValid;
        public NetworkBehaviourId NetworkBehaviourId => Id;
        public LookTarget LookTarget { get; private set; }
        public Transform Transform => transform;

        public override void Spawned()
        {
            LookTarget = GetComponent<LookTarget>();
        }

        public override void Despawned(Fusion.NetworkRunner runner, bool hasState)
        {
            if (GameManager.HasInstance)
            {
                GameManager.SuspiciousObjects.Remove(this);
            }
        }

        public bool IsSuspicious(SuspicionProfileGroup group, out SuspicionProfile profile)
        {
            // A missing Item makes the whole chain null, so the result is false, and a group
            // absent from the item's set also gives false.
            profile = Item?.Data.ItemSuspicionProfile.GetSuspicionProfile(group);
            return profile is { IsSuspicious: true }; 
        }

        public void GetApproachPoint(ActorController actor, out Vector3 position, out float approachDistance)
        {
            // Uses the rigidbody position rather than the transform position.
            position = Item.NetworkedRigidbody.RBPosition;
            approachDistance = Item.Data.ApproachDistance;
        }

        public float GetNormalizedSuspicionDistance(float distance) =>
            Mathf.Clamp01(distance / Item.Data.MaxDetectionDistance);
    }
}
