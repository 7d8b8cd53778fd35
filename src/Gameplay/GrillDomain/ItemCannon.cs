/*
 * Launches items that land in a drop area back out with an impulse, after a short delay.
 * ShootBackItems queues one timed action per eligible item. FixedUpdateNetwork, on forward ticks
 * only, fires expired actions and discards actions whose item has left the area. Whether an item
 * is skipped comes from an optional callback, and from a serialized filter when no callback is
 * set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fusion;
using Bralezo.Scripts.Gameplay.Inventory;
using UnityEngine;
using UnityEngine.Events;

namespace Bralezo.Scripts.Gameplay.GrillDomain
{
    public class ItemCannon : NetworkBehaviour
    {
        public Func<Item, bool> ShouldIgnoreItemCallback { get; set; }

        [SerializeField] private ItemDropArea _itemDropArea;
        [SerializeField] private Transform _shootDirection;

        [SerializeField] private bool _autoShootItemsOnAdd = true;
        [SerializeField] private float _shootForce = 4f;

        [SerializeField, Tooltip("How long after item drop should item be shot out again.")]
        private float _actionDelay = 0.5f;

        [SerializeField, Tooltip("Items matching this filter would not be shot back.")]
        private ItemFilter _ignoredItems = new();

        private readonly Dictionary<Item, ItemCannonShootAction> _actions = new();
        private readonly List<Item> _removalList = new();

        public override void Spawned()
        {
            // Only the state authority listens to the area, so automatic shots are queued only
            // there.
            if (HasStateAuthority)
            {
                _itemDropArea.OnItemsChanged += DropArea_ItemsChanged;
            }
        }

        public override void Despawned(NetworkRunner runner, bool hasState)
        {
            _itemDropArea.OnItemsChanged -= DropArea_ItemsChanged;
        }

        public override void FixedUpdateNetwork()
        {
            // Resimulated ticks are skipped so that each impulse is applied once rather than again
            // on every resimulation.
            if (!Runner.IsForward)
            {
                return;
            }

            foreach (var action in _actions.Values)
            {
                if (!_itemDropArea.ItemsInArea.Contains(action.ItemToShoot))
                {
                    _removalList.Add(action.ItemToShoot);
                }
                else if (action.ShootTimer.Expired(Runner))
                {
                    // The ignore check runs again at fire time, because the callback or filter may
                    // have changed since queueing. ForceShoot overrides it.
                    if (!ShouldIgnore(action.ItemToShoot) || action.ForceShoot)
                    {
                        // Clears both kinematic flags so physics can move the item. WakeUp makes a
                        // sleeping body take the impulse.
                        action.ItemToShoot.IsKinematicWhenDropped = false;
                        action.ItemToShoot.RigidBody.isKinematic = false;
                        action.ItemToShoot.RigidBody.WakeUp();
                        action.ItemToShoot.RigidBody.AddForce(_shootDirection.forward.normalized * _shootForce, ForceMode.Impulse);
                    }

                    // Expired actions are dropped whether or not the item was shot, so an ignored
                    // item is not retried until it is queued again.
                    _removalList.Add(action.ItemToShoot);
                }
            }

            // Removal is deferred because the dictionary cannot change while its values are being
            // enumerated.
            foreach (var toRemove in _removalList)
            {
                _actions.Remove(toRemove);
            }

            _removalList.Clear();
        }
        
        private void DropArea_ItemsChanged(bool obj)
        {
            if (_autoShootItemsOnAdd)
            {
                ShootBackItems();
            }
        }

        public void ShootBackItems(bool forceShoot = false)
        {
            foreach (var item in _itemDropArea.ItemsInArea)
            {
                // A forced shot skips the filter here, and the stored flag skips it again at fire
                // time.
                if (!forceShoot && ShouldIgnore(item))
                {
                    continue;
                }

                // Items still held by something are left alone.
                if (item.CurrentItemHolder != null)
                {
                    continue;
                }

                // An item already queued keeps its first timer, so further area changes do not
                // push its shot back.
                if (_actions.ContainsKey(item))
                {
                    continue;
                }
                
                // With the default 0.5 s delay, the shot fires on the first forward tick at least
                // half a second later.
                _actions[item] = new ItemCannonShootAction(item, TickTimer.CreateFromSeconds(Runner, _actionDelay), forceShoot);
            }
        }

        private bool ShouldIgnore(Item item)
        {
            if (ShouldIgnoreItemCallback != null)
            {
                // When set, the callback fully replaces the filter.
                return ShouldIgnoreItemCallback(item);
            }
            
            // An item the filter accepts is one that is not shot back.
            return _ignoredItems.AcceptsItem(item);
        }
    }

    internal class ItemCannonShootAction
    {
        public Item ItemToShoot { get; private set; }
        public TickTimer ShootTimer { get; private set; }
        public bool ForceShoot { get; private set; }

        public ItemCannonShootAction(Item item, TickTimer timer, bool forceShoot)
        {
            ItemToShoot = item;
            ShootTimer = timer;
            ForceShoot = forceShoot;
        }
    }
}
