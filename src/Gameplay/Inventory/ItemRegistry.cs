/*
 * Keeps the list of spawned items that Item reports to on spawn and despawn, and raises an event
 * for each addition and removal.
 */
using System;
using System.Collections.Generic;

namespace Bralezo.Scripts.Gameplay.Inventory
{
    public class ItemRegistry
    {
        private readonly List<Item> _activeItems = new();
        public IReadOnlyList<Item> ActiveItems => _activeItems;
		
        public event Action<Item> OnItemAdded;
        public event Action<Item> OnItemRemoved;

        public void ItemSpawned(Item item)
        {
            _activeItems.Add(item);
            OnItemAdded?.Invoke(item);
        }
        public void ItemDespawned(Item item)
        {
            _activeItems.Remove(item);
            OnItemRemoved?.Invoke(item);
        }

        /// <summary>
        /// Moves the item to the end of the list and raises removed then added, so listeners
        /// rebuild their entry. Remove drops only the first occurrence, and Add does not check for
        /// duplicates.
        /// </summary>
        public void ItemReplaced(Item item)
        {
            _activeItems.Remove(item);
            _activeItems.Add(item);
            OnItemRemoved?.Invoke(item);
            OnItemAdded?.Invoke(item);
        }
    }
} 
