// Stand-in for UCC's inventory and item types (plain: the inventory holds its default loadout, the amounts
// added to it and the item equipped in each slot; its character items are the CharacterItem components
// under it; equipping raises the equip/unequip events; nothing is spawned or animated).
using System.Collections.Generic;
using Opsive.Shared.Inventory;
using Opsive.UltimateCharacterController.Events;
using Opsive.UltimateCharacterController.Items;
using UnityEngine;

namespace Opsive.UltimateCharacterController.Inventory
{
    public abstract class InventoryBase : MonoBehaviour
    {
        [SerializeField] protected ItemIdentifierAmount[] m_DefaultLoadout = new ItemIdentifierAmount[0];
        [SerializeField] protected UnityItemEvent m_OnAddItemEvent = new UnityItemEvent();
        [SerializeField] protected UnityItemIntEvent m_OnEquipItemEvent = new UnityItemIntEvent();
        [SerializeField] protected UnityItemIntEvent m_OnUnequipItemEvent = new UnityItemIntEvent();

        private readonly Dictionary<uint, int> _amounts = new Dictionary<uint, int>();
        private readonly Dictionary<int, CharacterItem> _activeItems = new Dictionary<int, CharacterItem>();

        public ItemIdentifierAmount[] DefaultLoadout
        {
            get => m_DefaultLoadout;
            set => m_DefaultLoadout = value;
        }

        public UnityItemEvent OnAddItemEvent => m_OnAddItemEvent;

        public UnityItemIntEvent OnEquipItemEvent => m_OnEquipItemEvent;

        public UnityItemIntEvent OnUnequipItemEvent => m_OnUnequipItemEvent;

        internal int GetItemIdentifierAmount(IItemIdentifier itemIdentifier) =>
            itemIdentifier != null && _amounts.TryGetValue(itemIdentifier.ID, out int amount) ? amount : 0;

        public bool AddItemIdentifierAmount(IItemIdentifier itemIdentifier, int amount)
        {
            if (itemIdentifier == null)
            {
                return false;
            }

            _amounts[itemIdentifier.ID] = GetItemIdentifierAmount(itemIdentifier) + amount;
            return true;
        }

        public CharacterItem GetActiveCharacterItem(int slotID = 0) => _activeItems.TryGetValue(slotID, out CharacterItem item) ? item : null;

        public CharacterItem GetCharacterItem(IItemIdentifier itemIdentifier, int slotID)
        {
            if (itemIdentifier == null)
            {
                return null;
            }

            // The slotID argument is ignored here, so this returns the first CharacterItem under
            // the inventory whose definition ID matches, whatever slot it belongs to; UCC looks
            // the item up within the given slot.
            foreach (CharacterItem item in GetComponentsInChildren<CharacterItem>(true))
            {
                if (item.ItemDefinition != null && item.ItemDefinition.ID == itemIdentifier.ID)
                {
                    return item;
                }
            }

            return null;
        }

        public bool TryGetCharacterItem(IItemIdentifier itemIdentifier, int slotID, ref CharacterItem characterItem)
        {
            CharacterItem found = GetCharacterItem(itemIdentifier, slotID);
            if (found == null)
            {
                return false;
            }

            characterItem = found;
            return true;
        }

        // The item leaves the slot it was in, which raises the unequip event, then the equip event.
        public CharacterItem EquipItem(IItemIdentifier itemIdentifier, int slotID, bool immediateEquip)
        {
            CharacterItem item = GetCharacterItem(itemIdentifier, slotID);
            if (item == null)
            {
                return null;
            }

            CharacterItem previous = GetActiveCharacterItem(slotID);
            if (previous == item)
            {
                return item;
            }

            if (previous != null)
            {
                m_OnUnequipItemEvent.Invoke(previous, slotID);
            }

            _activeItems[slotID] = item;
            m_OnEquipItemEvent.Invoke(item, slotID);
            return item;
        }

        internal void RemoveActiveCharacterItem(CharacterItem item)
        {
            foreach (KeyValuePair<int, CharacterItem> active in new List<KeyValuePair<int, CharacterItem>>(_activeItems))
            {
                if (active.Value == item)
                {
                    _activeItems.Remove(active.Key);
                    m_OnUnequipItemEvent.Invoke(item, active.Key);
                }
            }
        }
    }

    public class Inventory : InventoryBase
    {
    }

    public class ItemType : ItemDefinitionBase, IItemIdentifier
    {
        [SerializeField] protected uint m_ID;

        public override uint ID => m_ID;
    }
}
