/*
 * Accepts items dropped into a bin and, after a short delay, despawns the ones its filter accepts
 * and shoots the rest back out. Only the state authority subscribes to the drop area's change
 * notice, which starts a TickTimer in _actions for each newly present item. FixedUpdateNetwork
 * checks those timers on forward ticks, acts on the expired ones and drops items that left the
 * area. Finished entries are collected in _removalList and removed after the loop, because a
 * dictionary cannot change while it is being enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fusion;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.CharacterController.Abilities;
using Bralezo.Scripts.CharacterController.Detectables;
using Bralezo.Scripts.Gameplay.Inventory;
using Bralezo.Scripts.Gameplay.Inventory.ItemUsage.UseActionImplementations;
using Bralezo.Scripts.Gameplay.UI.Detectables;
using Bralezo.Scripts.Utils;
using Bralezo.Scripts.Utils.Extensions;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.RestaurantDomain
{
    public class Trashcan : NetworkBehaviour, IPutDownLocation, IDetectableObject
    {
        #region SERIALIZED MEMBERS
        
        [SerializeField]
        private ItemDropArea _itemDropArea;
        [SerializeField]
        private Transform _shootDirection;
        [SerializeField]
        private float _shootForce = 4f;
        [SerializeField, Tooltip("How long after item drop should action (shoot/destroy) occur.")]
        private float _actionDelay = 0.5f;
        [SerializeField] 
        public ItemFilter TrashableItems = new();

        #endregion
        #region PROPERTIES
        
        public bool IsSpawned => IsValid;
        public NetworkBehaviourId NetworkBehaviourId => Id;
        
        #endregion
        
        /// <summary>
        /// Pending action for each item in the drop area, keyed by the item. An entry is removed
        /// once it is acted on or once the item leaves.
        /// </summary>
        private readonly Dictionary<Item, TickTimer> _actions = new Dictionary<Item, TickTimer>();
        private readonly List<Item> _removalList = new List<Item>();
        
        #region OBJECT LIFE-CYCLE

        public override void Spawned()
        {
            // Timers and despawns run only where this peer holds state authority, so other peers
            // never schedule actions.
            if (HasStateAuthority)
            {
                _itemDropArea.OnItemsChanged += DestroyItems;
            }
        }

        #endregion

        #region DETECTABLE IMPLEMENTATION

        public bool CanBeDetectedBy(ActorController actor)
        {
            return true;
        }

        #endregion

        #region PUT DOWN ITEM ACTIONS

        public bool CanPutDown(Item item, PutDownItemAction putDownItemAction)
        {
            // The same filter decides again when the delay ends, so an item accepted here is
            // despawned rather than shot out.
            return TrashableItems.AcceptsItem(item);
        }

        public void Preview(Item item, Transform previewModel)
        {
            previewModel.transform.position = _shootDirection.position;
            previewModel.transform.rotation = _shootDirection.rotation;
        }

        public void PutDown(Item item)
        {
            item.SetPositionAndRotation(_shootDirection.position, _shootDirection.rotation);
        }
        
        #endregion

        #region DETECTABLE OBJECT INTERFACE
        
        public void UpdateDetectableObjectContextInfo(DetectableObjectContextInfo contextInfo)
        {
            contextInfo.DisplayName = "Trashcan";
            contextInfo.IsVisible = true;
        }

        #endregion

        #region OBJECT DESTRUCTION

        public override void Despawned(NetworkRunner runner, bool hasState)
        {
            _itemDropArea.OnItemsChanged -= DestroyItems;
        }
        
        #endregion

        #region NETWORK MECHANICS

        public override void FixedUpdateNetwork()
        {
            // Skipping resimulated ticks keeps a despawn or an impulse from running again when a
            // tick is replayed.
            if (!Runner.IsForward)
            {
                return;
            }
            
            foreach ((Item item, TickTimer timer) in _actions)
            {
                // Item left arena. Cancel all plans involving said item.
                if (!_itemDropArea.ItemsInArea.Contains(item))
                {
                    _removalList.Add(item);
                    continue;
                }
                
                if (timer.Expired(Runner))
                {
                    // Items the filter rejects get one impulse of _shootForce (4 by default) along
                    // the shoot transform's forward axis.
                    if (TrashableItems.AcceptsItem(item))
                    {
                        Runner.Despawn(item.Object);
                    }
                    else
                    {
                        item.GetComponent<Rigidbody>().AddForce(
                            _shootDirection.forward.normalized * _shootForce,
                            ForceMode.Impulse); 
                    }

                    // Both outcomes end the plan for this item. If the item is still in the area,
                    // the next change notice schedules it again.
                    _removalList.Add(item);
                }
            }

            foreach (Item item in _removalList)
            {
                _actions.Remove(item);
            }
            
            _removalList.Clear();
        }

        private void DestroyItems(bool itemsRemoved)
        {
            foreach (Item item in _itemDropArea.ItemsInArea)
            {
                // Existing timers are kept, so an item keeps its first deadline however many
                // change notices arrive. For example, with the 0.5 s default, an item that lands
                // at t=0 is handled at about t=0.5, even if another item lands at t=0.3.
                if (!_actions.ContainsKey(item))
                {
                    _actions[item] = TickTimer.CreateFromSeconds(Runner, _actionDelay);
                }
            }
        }
        
        #endregion // NETWORK MECHANICS
    }
}
