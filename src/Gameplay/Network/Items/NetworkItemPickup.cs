/*
 * Pickup whose collection must first be agreed over the network. The character controller's pickup
 * call is intercepted: it only asks the NetworkDroppedItem for authority and returns true. The
 * real inventory pickup runs later in OnPickupSuccessful, once this peer owns the item. Each
 * picked-up character item is reported through OnPickup. With despawning on, DestroyPickup hooks a
 * one-shot handler that despawns the networked object at the end of the frame. With despawning
 * off, the object stays and the picked identifiers are tracked, so that dropping one of them
 * clears the networked picked-up flag.
 */
using System;
using System.Collections.Generic;
using Bralezo.Scripts.Utils.Attributes;
using Opsive.Shared.Events;
using Opsive.Shared.Inventory;
using Opsive.UltimateCharacterController.Inventory;
using Opsive.UltimateCharacterController.Items;
using Opsive.UltimateCharacterController.Objects.CharacterAssist;
using UnityEngine;
using EventHandler = Opsive.Shared.Events.EventHandler;
using TaskScheduler = Bralezo.Scripts.Utils.TaskScheduler;

namespace Bralezo.Scripts.Gameplay.Network.Items
{
    [RequireComponent(typeof(NetworkDroppedItem))]
    public partial class NetworkItemPickup : ItemPickup
    {
        [SerializeField]
        private bool _despawnOnPickup = true;
        [Space, Header("Network"), SerializeField, AutoAssign(false)]
        private NetworkDroppedItem _networkItem;
        
        /// <summary>
        /// Holds the identifiers taken from this object when it is not despawned. Cleared on each
        /// successful pickup.
        /// </summary>
        private readonly HashSet<IItemIdentifier> _itemsPickedUp = new HashSet<IItemIdentifier>(2);
        public Action<CharacterItem> OnPickup;


        /// <summary>
        /// Reads the first entry, so it throws if the pickup has no item definition amounts.
        /// </summary>
        public ItemDefinitionBase FirstItemDefinition => m_ItemDefinitionAmounts[0].ItemDefinition;
        
        protected override bool DoItemIdentifierPickupInternal(GameObject character, InventoryBase inventory, int slotID, bool immediatePickup, bool forceEquip)
        {
            if (_networkItem.IsPickedUp)
                return false;
            
            // True here only means the request was made. If the base pickup later fails, the
            // callback returns false and IsPickedUp stays false.
            _networkItem.RequestPickUp(()=>OnPickupSuccessful(character, inventory, slotID, immediatePickup, forceEquip));
            
            return true;
        }
        
        private bool OnPickupSuccessful(GameObject character, InventoryBase inventory, int slotID, bool immediatePickup, bool forceEquip)
        {
            if (!base.DoItemIdentifierPickupInternal(character, inventory, slotID, immediatePickup, forceEquip))
                return false;
            _itemsPickedUp.Clear();
            CharacterItem characterItem = default;
            var itemDefinitionAmounts = GetItemDefinitionAmounts();
            foreach (var itemIdentifierAmount in itemDefinitionAmounts)
            {
                if (inventory.TryGetCharacterItem(itemIdentifierAmount.ItemIdentifier, 0, ref characterItem))
                {
                    OnPickup?.Invoke(characterItem);
                    if (_despawnOnPickup == false)
                    {
                        _itemsPickedUp.Add(characterItem.ItemIdentifier);
                    }
                }
            }

            if (_despawnOnPickup == false)
            {
                // Registered on the picking character, so only that character's drops are seen.
                EventHandler.RegisterEvent<CharacterItem, int>(character, "OnInventoryRemoveItem", OnItemDropped);
            }
            
            return true;
        }

        private void OnItemDropped(CharacterItem item, int amount)
        {
            if (_itemsPickedUp.Contains(item.ItemIdentifier) == false)
            {
                return;
            }

            EventHandler.UnregisterEvent<CharacterItem, int>(item.Character, "OnInventoryRemoveItem", OnItemDropped);
            // Clearing the flag lets this networked item be claimed again.
            _networkItem.MarkAsNotDropped();
        }

        public override void DestroyPickup()
        {
            if (_despawnOnPickup == false) 
                return;
            // Nothing is destroyed here. The despawn waits for the next OnPickup invocation.
            OnPickup += DespawnAtEndOfFrame;
        }

        /// <summary>
        /// Runs once: the networked item is despawned after the frame, when the pickup has finished
        /// with it.
        /// </summary>
        private void DespawnAtEndOfFrame(CharacterItem item)
        {
            OnPickup -= DespawnAtEndOfFrame;
            TaskScheduler.ScheduleEndOfFrame(() => _networkItem.Runner.Despawn(_networkItem.Object));
        }
    }
}
