/*
 * Keeps the set of item pickups whose colliders are in this trigger, found through each collider's
 * parent chain. Being a set, an item with several colliders is listed once. GetItems drops
 * destroyed items and returns the live set rather than a copy.
 */
using System.Collections.Generic;
using Bralezo.Scripts.Gameplay.Network.Items;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.RestaurantDomain
{
    public class FoodInputTrigger : MonoBehaviour
    {
        private readonly HashSet<NetworkItemPickup> _itemsInside = new();
        
        private void OnTriggerEnter(Collider other)
        {
            var item = other.GetComponentInParent<NetworkItemPickup>();
            if (item != null)
            {
                _itemsInside.Add(item);
            }
        }
        
        private void OnTriggerExit(Collider other)
        {
            var item = other.GetComponentInParent<NetworkItemPickup>();
            if (item != null)
            {
                _itemsInside.Remove(item);
            }
        }
    
        public IReadOnlyCollection<NetworkItemPickup> GetItems()
        {
            // Unity's null check also matches destroyed objects, so pickups destroyed while inside
            // are pruned here.
            _itemsInside.RemoveWhere(item => item == null);
            return _itemsInside;
        }
    }
}
