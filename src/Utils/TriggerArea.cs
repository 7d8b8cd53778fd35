using System;
using System.Collections.Generic;
using Fusion;
using Fusion.Addons.Physics;
using Bralezo.Scripts.Gameplay;
using Bralezo.Scripts.Utils.Extensions;
using UnityEngine;

namespace Bralezo.Scripts.Utils
{
    /// <summary>
    /// Base class implementing the core TriggerArea logic. allows creating derived classes only implementing
    /// get component function, without have to duplicate the entire rest of the logic.
    /// </summary>
    /// <typeparam name="T">Type being tracked.</typeparam>
    public abstract class TriggerArea<T> : MonoBehaviour where T : MonoBehaviour
    {
        public event Action<T> OnItemEnter;
        public event Action<T> OnItemExit;

        /// <summary>
        /// Triggered on any change in _items collection. If item was removed (eg destroyed), that argument will be true.
        /// </summary>
        public event Action<bool> OnItemsChanged;
        
        /// <summary>
        /// Returns true if there if at least one item in ItemsInArea collection. 
        /// </summary>
        public bool HasItems => ItemsInArea.Count > 0;

        /// <summary>
        /// _one and _two are the two buffers that _newList alternates between; _activeList always
        /// ends up pointing at one of them after a tick.
        /// </summary>
        private readonly List<T> _two = new();

        /// <summary>
        /// Add items here when OnTriggerStay is called to capture any items in the current trigger area.
        /// Allows us to avoid adding the same item multiple times.
        /// </summary>
        private readonly List<T> _addedItems = new();

        /// <summary>
        /// Read-only access the the active trigger items. Should not keep reference; as it will switch between
        /// the two internal lists.
        /// </summary>
        public IReadOnlyCollection<T> ItemsInArea => _activeList;

        /// <summary>
        /// _activeList is switched to _newLists each physics tick, and a new _newList is used. Items in the new list
        /// then compared to the old list to determine what items to trigger for.
        /// </summary>
        private List<T> _activeList = new();
        
        private List<T> _newList;
        private List<T> _one;
        
        private RunnerSimulatePhysics _physicsSimulator;
        private ActivatorEvent<GameManager>.ActivatorEventReference _gameReady;

        private void Awake()
        {
            // _activeList starts as _one, so the first tick swaps to _two and the alternation
            // between the two lists holds.
            _one = _activeList;
            _newList = _two;
        }

        private void OnEnable()
        {
            if (GameManager.Instance == null)
            {
                return;
            }

            _gameReady = GameManager.OnGameReadyToStart;
            // Physics is hooked only once the game is ready, because the runner and its
            // RunnerSimulatePhysics may not exist at enable time.
            _gameReady.Subscribe(RegisterPhysics, true);
        }

        private void RegisterPhysics()
        {
            if (!isActiveAndEnabled)
            {
                return;
            }

            // Guards against subscribing ProcessTick twice when the ready event fires more than
            // once.
            if (_physicsSimulator != null)
            {
                return;
            }

            NetworkRunner runner = GameManager.Runner;
            if (runner == null)
            {
                return;
            }
            
            _physicsSimulator = runner.GetComponent<RunnerSimulatePhysics>();
            if (_physicsSimulator != null)
            {
                _physicsSimulator.OnAfterSimulate += ProcessTick;
            }
        }

        private void OnDisable()
        {
            _gameReady?.Unsubscribe(RegisterPhysics);
            _gameReady = null;
            
            if (_physicsSimulator != null)
            {
                _physicsSimulator.OnAfterSimulate -= ProcessTick;
                _physicsSimulator = null;
            }
            
            if (_activeList is { Count: > 0 })
            {
                // On disable, every item still inside gets an exit event so listeners are not left
                // thinking items are in the area.
                foreach (T item in _activeList)
                {
                    if (item != null)
                    {
                        OnItemExit?.Invoke(item);
                    }
                }

                _activeList.Clear();
                _newList?.Clear();
                _addedItems.Clear();

                OnItemsChanged?.Invoke(false);
            }
        }

        private void OnTriggerStay(Collider other)
        {
            // Stays during resimulation are ignored so replayed ticks do not add items again.
            if (GameManager.Runner == null || GameManager.Runner.IsResimulation)
            {
                return;
            }

            if (TryGetItem(other, out T item))
            {
                // AddUnique stops a collider that reports several stays, or several colliders of
                // one item, from counting the item twice; an item only counts as entered if the
                // last tick did not already hold it.
                if (_newList.AddUnique(item) && !_activeList.Contains(item))
                {
                    _addedItems.Add(item);
                }
            }
        }

        /// <summary>
        /// Ran on physics simulation step. Check if we have any _items in the trigger area not in the active lists,
        /// items no longer in the trigger area, or destroyed between ticks (the code protects against null items).
        /// Trigger events if any items have been added removed or not destroyed. The code protects against multiple
        /// events on item removed/destroyed not being triggered.
        /// </summary>
        private void ProcessTick(NetworkRunner runner)
        {
            if (!isActiveAndEnabled || runner == null || runner.IsResimulation)
            {
                return;
            }

            // Swap the lists, effectively triggering stays
            List<T> previousActiveList = _activeList;
            // The list filled by this tick's OnTriggerStay calls becomes the active set; anything
            // that received no stay this tick is treated as having left.
            _activeList = _newList;

            // Automatically remove anything destroyed since last tick
            _activeList.RemoveAll(i => i == null);

            bool itemDestroyed = false;
            bool hasChanges = false;

            // exit: old items not in new
            foreach (T item in previousActiveList)
            {
                if (item == null)
                {
                    itemDestroyed = true;
                    hasChanges = true;
                    continue; // destroyed implies exit, but we don't have the item anymore
                }

                // _newList and _activeList are the same list here, so this compares the previous
                // set with the current one.
                if (!_newList.Contains(item))
                {
                    OnItemExit?.Invoke(item);
                    hasChanges = true;
                }
            }

            // enter: newly added items
            foreach (T item in _addedItems)
            {
                if (item != null)
                {
                    OnItemEnter?.Invoke(item);
                    hasChanges = true;
                }
            }

            if (hasChanges)
            {
                OnItemsChanged?.Invoke(itemDestroyed);
            }

            // swap buffers for next tick
            _newList = _newList == _one ? _two : _one;
            _newList.Clear();
            _addedItems.Clear();
        }

        /// <summary>
        /// Process the collider and determine if it contains type T component. Can be a direct component, or
        /// child game object component; depending on the collider and set up.
        /// </summary>
        /// <param name="collider">Collider to check.</param>
        /// <param name="item">Found item or null.</param>
        /// <returns></returns>
        protected abstract bool TryGetItem(Collider collider, out T item);
    }
}
