// Stand-in for Opsive.Shared.Inventory's item definition and identifier types (plain: they hold their id,
// definition and amount).
using System;
using UnityEngine;

namespace Opsive.Shared.Inventory
{
    public interface IItemIdentifier
    {
        uint ID { get; }
    }

    public abstract class ItemDefinitionBase : ScriptableObject
    {
        public abstract uint ID { get; }
    }

    [Serializable]
    public struct ItemIdentifierAmount
    {
        [SerializeField] private ItemDefinitionBase m_ItemDefinition;
        [SerializeField] private int m_Amount;

        public ItemDefinitionBase ItemDefinition => m_ItemDefinition;

        // An item type is its own identifier.
        public IItemIdentifier ItemIdentifier => m_ItemDefinition as IItemIdentifier;

        public int Amount
        {
            get => m_Amount;
            set => m_Amount = value;
        }
    }
}
