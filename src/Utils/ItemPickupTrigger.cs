/*
 * Marked obsolete. When a collider enters the trigger, it looks for an ItemPickup on that collider
 * or its parents. It raises the event with that pickup only if one of its item definition amounts
 * matches the configured item type.
 */
using System.Linq;
using Opsive.UltimateCharacterController.Inventory;
using Opsive.UltimateCharacterController.Objects.CharacterAssist;
using UnityEngine;
using UnityEngine.Events;

namespace Bralezo.Scripts.Utils
{
    [System.Obsolete("UCC class, we use a different system now")]
    public class ItemPickupTrigger : MonoBehaviour
    {
        [SerializeField]
        ItemType _itemType;

        [SerializeField]
        UnityEvent<ItemPickup> _onTriggerEnter;

        void OnTriggerEnter(Collider other)
        {
            var pickup = other.GetComponentInParent<ItemPickup>();

            if (pickup != null && pickup.GetItemDefinitionAmounts().Any(ida => ida.ItemDefinition == _itemType))
                _onTriggerEnter?.Invoke(pickup);
        }
    }
}
