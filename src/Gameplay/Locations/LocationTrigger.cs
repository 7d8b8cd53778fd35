/*
 * Sets the location of any location-aware object entering this trigger, and of the held item of a
 * spawned actor controller with an inventory.
 */
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.Utils.Extensions;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Locations
{
	public class LocationTrigger : MonoBehaviour
	{
		[SerializeField] private Location _location;

		private void OnTriggerEnter(Collider candidate)
		{
			var actor = candidate.GetComponentInParent<ILocationAware>();
			// Colliders without a live location-aware parent are ignored.
			if (!actor.IsValidUnityObject())
				return;
			
			actor.Location.Set(_location);
			
			// Non-controllers, unspawned actors and actors without an inventory stop here.
			if (actor is not ActorController {IsSpawned: true} controller || controller.Inventory == null)
				return;
			
			if (controller.Inventory.IsHoldingItem)
			{
				controller.Inventory.HeldItem.Location.Set(_location);
			}
		}
	}
}
