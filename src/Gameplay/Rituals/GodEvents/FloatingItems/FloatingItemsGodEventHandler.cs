/*
 * Makes items float for the duration of a god event whose configuration matches the serialized
 * one. On entering Running it starts floating every active item and subscribes to item-added
 * notifications so items created mid-event float too. On leaving Running it stops every tracked
 * floater and unsubscribes. The _itemFloaters list is the state shared between those calls, and it
 * holds each floater only once.
 */
using Bralezo.Scripts.Environment;
using Bralezo.Scripts.Gameplay.Inventory;
using Bralezo.Scripts.Utils;
using Bralezo.Scripts.Utils.Network;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Rituals.GodEvents.FloatingItems
{
    public class FloatingItemsGodEventHandler : BaseGodEventHandler
    {
        [SerializeField]
        private GenericGodEventConfiguration _floatingItemsConfiguration;

        /// <summary>
        /// Floaters started by this handler; exit stops exactly these, so items without a floater
        /// component are never touched.
        /// </summary>
        private readonly System.Collections.Generic.List<ItemZeroGravityFloater> _itemFloaters = new();

        protected override bool CanInitializeGodEvent(Utils.Gods god, GodEventConfiguration eventConfiguration)
        {
            // Claims only events configured with this handler's own configuration asset, matched
            // by reference.
            return eventConfiguration == _floatingItemsConfiguration;
        }

        protected override bool InitializeGodEvent(RuntimeGodEvent godEvent)
        {
            return true;
        }
        
        protected override bool LoadGodEvent(RuntimeGodEvent godEvent)
        {
            // Loading uses the same configuration match as initialization.
            return godEvent.EventConfiguration == _floatingItemsConfiguration;
        }

        public override void OnEnterState(RuntimeGodEvent godEvent, RuntimeGodEventState state)
        {
            // Other states do nothing, so floating is tied to Running alone.
            if (state != RuntimeGodEventState.Running)
                return;
            
            // Make all items floating
            foreach (Item item in GameManager.Items.ActiveItems)
            {
                AddItemToFloaters(item);
            }
                
            // When item was added during game
            GameManager.Items.OnItemAdded += Manager_ItemAdded;
        }

        public override void OnExitState(RuntimeGodEvent godEvent, RuntimeGodEventState state)
        {
            if (state != RuntimeGodEventState.Running)
                return;
            
            // Return item to original position
            StopAllItemFloaters();

            // Unsubscribe only while a GameManager instance exists, so exiting during teardown
            // does not touch a missing manager.
            if (SingletonMonoBehaviour<GameManager>.HasInstance)
            {
                GameManager.Items.OnItemAdded -= Manager_ItemAdded;
            }
        }

        private void Manager_ItemAdded(Item item)
        {
            AddItemToFloaters(item);
        }

        private void AddItemToFloaters(Item item)
        {
            // The Contains check keeps an item that is both already active and reported as added
            // from being started twice or listed twice.
            if (item.TryGetComponent(out ItemZeroGravityFloater itemFloater) &&
                !_itemFloaters.Contains(itemFloater))
            {
                itemFloater.StartFloating();
                _itemFloaters.Add(itemFloater);
            }
        }

        private void StopAllItemFloaters()
        {
            foreach (var itemFloater in _itemFloaters)
            {
                itemFloater.StopFloating();
            }

            // Clearing the list lets a later Running state start fresh with the then-current
            // items.
            _itemFloaters.Clear();
        }
    }
}
