/*
 * Moves an item's visual object onto the holder's socket while the item is held, and back to its
 * original parent when dropped, driven by the item's PickedUp and Dropped events. On pickup the
 * pivot is placed at the socket manager's position and rotation for this item's data.
 */
using Fusion.Addons.Physics;
using Bralezo.Scripts.Gameplay.Inventory;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters.Ragdoll {
    [RequireComponent(typeof(Item))]
    public class ActorRagdollItemVisualPivotSetter : MonoBehaviour {
        [SerializeField] private Transform _visualTransform;
        [SerializeField] private Transform _pickupPivotTransform;

        private Item _item;
        private ActorRagdoll _ragdoll;
        private Transform _itemVisualParent;

        private void Awake() {
            _item = GetComponent<Item>();
            _item.PickedUp += Item_PickedUp;
            _item.Dropped += Item_Dropped;
            // The original parent is captured once so that Item_Dropped can restore it.
            _itemVisualParent = _visualTransform.parent;
            _ragdoll = GetComponent<ActorRagdoll>();
        }

        private void OnDestroy() {
            _item.PickedUp -= Item_PickedUp;
            _item.Dropped -= Item_Dropped;

            // While the item is held, the visual sits under a socket outside this object's
            // hierarchy and would otherwise outlive it, so it is destroyed explicitly.
            if (_visualTransform != null) {
                Destroy(_visualTransform.gameObject);
            }
        }

        private void Item_PickedUp(ActorInventory inventory) {
            var itemData = _item.Data;

            var socketTransform = inventory.SocketManager.GetSocketTransform(itemData);

            _visualTransform.SetParent(socketTransform);
            _pickupPivotTransform.position = inventory.SocketManager.GetItemPosition(itemData);
            _pickupPivotTransform.rotation = inventory.SocketManager.GetItemRotation(itemData);
        }

        private void Item_Dropped() {
            _visualTransform.SetParent(_itemVisualParent);
        }
    }
}
