/*
 * One slot that holds a single item. It filters candidates by their ItemData through ItemFilter,
 * places preview models and attached items on its own transform, and remembers the attached item
 * until ClearItem.
 */
using System.Runtime.CompilerServices;
using Bralezo.Scripts.Gameplay.Inventory;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.RestaurantDomain
{
    public class ItemPutDownAnchor : MonoBehaviour
    {
        [SerializeField] public ItemFilter ItemFilter = new();
        public bool HasItemAttached => AttachedItem != null;
        public Item AttachedItem { get; private set; }

        public bool Accepts(Item item)
        {
            return Accepts(item.Data);
        }
        
        public bool Accepts(ItemData itemData)
        {
            return ItemFilter.AcceptsItem(itemData);
        }

        public void ShowPreview(Transform model)
        {
            model.position = transform.position;
            model.rotation = transform.rotation;
        }

        public void Attach(Item item)
        {
            AttachedItem = item;
            // Attach checks neither the filter nor an existing attachment; ItemPutDownLocation
            // picks a free, accepting anchor before calling it.
            item.SetPositionAndRotation(transform.position, transform.rotation);
        }

        public void ClearItem()
        {
            AttachedItem = null;
        }
    }
}
