/*
 * Narrows colliders entering the trigger area to the Item or ActorController found on the collider
 * or its parents. An item counts only if it is a valid, spawned network object that nobody holds;
 * an actor counts if it is a valid network object.
 */
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.Gameplay.Inventory;
using Bralezo.Scripts.Utils;
using Bralezo.Scripts.Utils.Extensions;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.RestaurantDomain
{
    public class ItemActorDetectionArea : TriggerArea<MonoBehaviour>
    {
        protected override bool TryGetItem(Collider other, out MonoBehaviour component)
        {
            // Items are checked before actors, so a collider under both reports the item. The
            // component is still handed out when the item fails the checks.
            if (other.TryGetComponentInParent(out Item item))
            {
                component = item;
                return item.IsValidNetworkObject() && item.IsSpawned && !item.IsHeld;
            }

            if (other.TryGetComponentInParent(out ActorController actor))
            {
                component = actor;
                return actor.IsValidNetworkObject();
            }

            component = null;
            return false;
        }
    }
}
