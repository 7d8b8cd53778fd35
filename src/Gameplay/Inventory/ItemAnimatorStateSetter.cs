/*
 * Passes an item's animator state to the holder's InventoryAnimatorParameterSetter while the item
 * is held. That setter is looked up on pickup and released on drop, after a reset to Idle.
 * TriggerItemState sets a state for one frame and then resets to Idle through a coroutine.
 * SetItemState cancels that pending reset first.
 */
using System.Collections;
using GodspearP.BasicUtilities;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Inventory
{
    [RequireComponent(typeof(Item))]
    public class ItemAnimatorStateSetter : MonoBehaviour
    {
        private Item _item;
        private InventoryAnimatorParameterSetter _inventoryAnimatorParameterSetter;
        private int _currentItemStateCooldownId;

        private void Awake()
        {
            _item = GetComponent<Item>();

            _item.PickedUp += Item_PickedUp;
            _item.Dropped += Item_Dropped;
        }

        private void OnDestroy()
        {
            _item.PickedUp -= Item_PickedUp;
            _item.Dropped -= Item_Dropped;
        }

        private void Item_PickedUp(ActorInventory pickedUpInventory)
        {
            // Looked up on each pickup among the children of the item's holder; when none is found
            // it stays null and states are ignored.
            _inventoryAnimatorParameterSetter = _item.CurrentItemHolder.GetComponentInChildren<InventoryAnimatorParameterSetter>();
        }

        private void Item_Dropped()
        {
            // The reset runs before the reference is cleared so that the holder's animator returns
            // to Idle.
            ResetItemState();
            _inventoryAnimatorParameterSetter = null;
        }

        public void ResetItemState()
        {
            SetItemState(ItemAnimatorState.Idle);
        }

        public void SetItemState(int state)
        {
            // Cancels a pending reset so it cannot overwrite the state set here.
            CancelCooldowns();

            if (_inventoryAnimatorParameterSetter != null)
            {
                _inventoryAnimatorParameterSetter.SetItemState(state);
            }
        }

        private void CancelCooldowns()
        {
            CoroutineRunner.Cancel(ref _currentItemStateCooldownId);
        }

        public void TriggerItemState(int state)
        {
            SetItemState(state);
            _currentItemStateCooldownId = CoroutineRunner.StartCoroutine(DoCurrentStateCooldown());
        }
        
        private IEnumerator DoCurrentStateCooldown()
        {
            // Waits until the end of the frame, so the triggered state lasts for the rest of this
            // frame before returning to Idle.
            yield return new WaitForEndOfFrame();
            
            ResetItemState();
        }
    }
}
