/*
 * Keeps an animator's held-item parameters in step with the sibling inventory. Each held-item
 * change writes the item's animator id, or -1 when nothing is held, and SetItemState writes a
 * separate item-state integer.
 */
using Bralezo.Scripts.Gameplay.Inventory;
using UnityEngine;

namespace Bralezo.Scripts
{
    [RequireComponent(typeof(ActorInventory))]
    public class InventoryAnimatorParameterSetter : MonoBehaviour
    {
        [SerializeField]
        private Animator _animator;
        private ActorInventory _characterInventory;

        private void Awake()
        {
            _characterInventory = GetComponent<ActorInventory>();
            _characterInventory.HeldItemChanged += Inventory_HeldItemChanged;
        }

        private void OnDestroy()
        {
            _characterInventory.HeldItemChanged -= Inventory_HeldItemChanged;
        }

        private void Inventory_HeldItemChanged(Item itemHeld)
        {
            // Uses the inventory's current held item rather than the event argument.
            if (_characterInventory.HeldItem != null)
            {
                _animator.SetInteger("EquippedItemIndex", _characterInventory.HeldItem.Data.AnimatorId);
            }
            else
            {
                _animator.SetInteger("EquippedItemIndex", -1);
            }
        }

        public void SetItemState(int state)
        {
            _animator.SetInteger("EquippedItemStateIndex", state);
        }
    }
}
