using System;
using System.Collections.Generic;
using GodspearP.BasicUtilities;
using Opsive.Shared.Inventory;
using Opsive.UltimateCharacterController.Inventory;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Network.FusionUCCFacade
{
    /// <summary>
    /// The item types that cross the network by ID or by name. Every peer loads the same asset, so
    /// an ID sent by one peer finds the same item type on another.
    /// </summary>
    public class ItemIdentifierTracker : SingletonScriptableObject<ItemIdentifierTracker>
    {
        [Serializable]
        public class TrackedItemType
        {
            public ItemType ItemType;
            public List<GameObject> Prefabs = new List<GameObject>();
        }

        [SerializeField] private List<TrackedItemType> _itemTypes = new List<TrackedItemType>();

        public static ItemIdentifierTracker ItemCollectionInstance => Instance;

        /// <summary>
        /// Null when no tracked item type has that ID.
        /// </summary>
        public static IItemIdentifier GetItemIdentifier(uint id)
        {
            foreach (TrackedItemType trackedItemType in Instance._itemTypes)
            {
                if (trackedItemType.ItemType != null && trackedItemType.ItemType.ID == id)
                {
                    return trackedItemType.ItemType;
                }
            }

            return null;
        }

        public TrackedItemType GetItemType(string itemName)
        {
            return _itemTypes.Find(itemType => itemType.ItemType != null && itemType.ItemType.name == itemName);
        }
    }
}
