using Fusion;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.CharacterController.NPC;
using Bralezo.Scripts.Utils;
using Bralezo.Scripts.Utils.Extensions;
using Bralezo.Scripts.Utils.Network;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters.Brain.Suspicion
{
    /// <summary>
    /// An object an NPC can find suspicious, approach and look at, addressed on the network by its
    /// behaviour id.
    /// </summary>
    public interface ISuspiciousObject : IUnityObject, ISpawnAware
    {
        NetworkBehaviourId NetworkBehaviourId { get; }
        
        LookTarget LookTarget { get; }

        /// <returns>True if the object is suspicious to the specified profile.</returns>
        bool IsSuspicious(SuspicionProfileGroup group, out SuspicionProfile profile);

        /// <summary>
        /// Get the point representing where someone should stand to approach this object.
        /// </summary>
        void GetApproachPoint(ActorController actor, out Vector3 position, out float approachDistance);

        /// <summary>
        /// True when the actor is within the approach distance of the point this object chooses for
        /// it.
        /// </summary>
        bool WithinApproachDistance(ActorController actor)
        {
            GetApproachPoint(actor, out var position, out var approachDistance);

            return actor.IsInRange(position, approachDistance);
        }

        /// <summary>
        /// Return a normalized suspicion level based on the distance from this object.
        /// </summary>
        /// <param name="distance">Distance from this object</param>
        /// <returns>0...1 where 1 means maximum suspicion.</returns>
        float GetNormalizedSuspicionDistance(float distance);

        /// <summary>
        /// Measures from this object's transform position, not from the approach point.
        /// </summary>
        float GetNormalizedSuspicionDistance(Vector3 target)
        {
            return GetNormalizedSuspicionDistance(Vector3.Distance(target, Transform.position));
        }

        public static ISuspiciousObject GetFromNetworkObject(NetworkObject networkObject)
        {
            return networkObject.GetComponentInChildren<ISuspiciousObject>();
        }

        /// <summary>
        /// The behaviour itself is checked before its children, so a behaviour implementing the
        /// interface takes precedence.
        /// </summary>
        public static ISuspiciousObject GetFromNetworkBehaviour(NetworkBehaviour behaviour)
        {
            return behaviour as ISuspiciousObject ?? behaviour.GetComponentInChildren<ISuspiciousObject>();
        }
    }

    public static class SuspiciousObjectExtensions
    {
        /// <summary>
        /// Returns false with a null profile when the object is no longer a valid network object,
        /// so callers can drop stale references first.
        /// </summary>
        public static bool IsValidAndSuspiciousFor(this ISuspiciousObject suspiciousObject,
            NpcActor actor, out SuspicionProfile profile)
        {
            if (!suspiciousObject.IsValidNetworkObject())
            {
                profile = null;
                return false;
            }

            return suspiciousObject.IsSuspicious(actor.Suspicion.SuspicionProfileGroup, out profile);
        }
    }
}
