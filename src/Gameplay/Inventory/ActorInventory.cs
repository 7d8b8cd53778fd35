/*
 * Holds the one networked item an actor carries and rules on pickup and drop requests.
 * RequestPickupItem and RequestDropItem run only on instances with input or state authority. They
 * write the networked HeldItem, forward the request to the Item, and stamp LastItemStateChangeTick
 * so that only one change happens per tick. Render-side changes of HeldItem reach
 * OnHeldItemChangedRender, which raises HeldItemChanged only when the held/not-held state flips.
 */
using System;
using Fusion;
using Bralezo.Scripts.Audio;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Inventory
{
    [RequireComponent(typeof(ActorItemSocketManager))]
    public class ActorInventory : NetworkBehaviour
    {
        [SerializeField, Tooltip("Test if the item pickup prediction gets rolled back correctly when a player requests pickup but it gets denied by the host." +
                                 "Picked up items by clients will be sent to the host player.")] 
        private bool _testClientPickupDenial;

        [Networked, OnChangedRender(nameof(OnHeldItemChangedRender))] public Item HeldItem { get; set; }
        [Networked] public int LastItemStateChangeTick { get; set; }
        
        public ActorItemSocketManager SocketManager { get; private set; }
        public bool IsHoldingItem => HeldItem != null;
        public event Action<Item> HeldItemChanged;
        
        /// <summary>
        /// Last held/not-held state seen by OnHeldItemChangedRender, so repeated render callbacks
        /// with the same state raise no event.
        /// </summary>
        private bool _isHeldLocal;
        
        private void Awake()
        {
            SocketManager = GetComponent<ActorItemSocketManager>();
        }
        
        public override void Spawned()
        {
            base.Spawned();
            
            // Runs the render handler once on spawn so listeners match an item that is already
            // held when this actor appears.
            OnHeldItemChangedRender();
        }

        public override void Despawned(NetworkRunner runner, bool hasState)
        {
            if (HeldItem != null)
            {
                HeldItem.CurrentItemHolderDroppedVisually();
            }

            RequestDropItem();
        }

        public bool IsHoldingItemOfType(ItemData itemData)
        {
            return IsHoldingItem && HeldItem.Data == itemData;
        }

        private void OnHeldItemChangedRender()
        {
            if (_isHeldLocal == IsHoldingItem)
                return;

            _isHeldLocal = IsHoldingItem;
            HeldItemChanged?.Invoke(HeldItem);
        }

        public void RequestPickupItem(Item item)
        {
            if (!HasInputAuthority && !HasStateAuthority)
                return;
            
            if (item == null)
                return;

            if (IsHoldingItem)
                return;

            if (item.IsHeld)
                return;
            
            // Rejects a second pickup or drop within the tick of the last change; e.g. a pickup
            // stamped at tick 120 blocks a drop until tick 121.
            if (Runner.Tick == LastItemStateChangeTick)
                return;

            // Test path: the host, acting for a remote actor, hands the item to its own local
            // player's inventory instead, so the client's predicted pickup is never confirmed.
            if (_testClientPickupDenial && HasStateAuthority && !HasInputAuthority)
            {
                GameManager.LocalPlayer.Inventory.RequestPickupItem(item);
                return;
            }
            
            // HeldItem is written before the item is told and before the tick is stamped.
            HeldItem = item;
            HeldItem.RequestPickup(this);
            LastItemStateChangeTick = Runner.Tick;
        }


        public void RequestDropItem(bool stayKinematic = false, bool hasPhysicsCollision = true, bool canBePickedUp = true)
        {
            if (!HasInputAuthority && !HasStateAuthority)
                return;
            
            if (!IsHoldingItem)
                return;
            
            if (Runner.Tick == LastItemStateChangeTick)
                return;

            HeldItem.RequestDrop(stayKinematic, hasPhysicsCollision, canBePickedUp);
            HeldItem = null;
            LastItemStateChangeTick = Runner.Tick;
        }
    }
}
