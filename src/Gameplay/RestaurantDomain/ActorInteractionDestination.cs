/*
 * Exposes an actor interaction spot: the point to walk to, an optional snap point, and occupancy
 * checks that query the items currently inside its detection area. Occupancy comes in two forms:
 * one counts only other live actors, the other counts anything at all except the given actor.
 */
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.Utils.Extensions;
using Sirenix.Utilities;
using System.Linq;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.RestaurantDomain
{
    public class ActorInteractionDestination : Fusion.NetworkBehaviour
    {
        [Tooltip("Where should the actor walk to.")]
        [SerializeField]
        [Space]
        private Transform _walkToPoint;

        [Tooltip("Where should the actor snap to when")]
        [SerializeField]
        private Transform _snapActorPoint;

        [SerializeField]
        private ItemActorDetectionArea _detectionArea;

        public bool HasSnapActorPoint => _snapActorPoint != null;
        public Transform SnapActorPoint => _snapActorPoint;
        public Transform WalkToPoint => _walkToPoint;

        public bool IsDestinationAvailable { get; private set; }

        /// <summary>
        /// True only if some item in the area casts to ActorController, differs from the given
        /// actor, and is still a valid network object; non-actor items never count here.
        /// </summary>
        public bool IsOccupiedByAnotherActorThan(ActorController actor)
        {
            return _detectionArea.ItemsInArea.FilterCast<ActorController>()
                                 .Any(other => other != actor && other.IsValidNetworkObject());
        }

        public bool HasItemsOtherThan(ActorController actor)
        {
            // Each item is compared with the actor viewed as a MonoBehaviour, so any non-actor
            // item makes this true, as does any other actor.
            return _detectionArea.ItemsInArea.Any(item => item != (MonoBehaviour)actor);
        }
    }
}
