// Stand-in for UCC's trajectory object and item pickups (plain: a trajectory object holds the motion it was
// given; a pickup holds its item amounts and adds them to the inventory that picks them up).
using Opsive.Shared.Inventory;
using Opsive.UltimateCharacterController.Inventory;
using UnityEngine;

namespace Opsive.UltimateCharacterController.Objects
{
    public class TrajectoryObject : MonoBehaviour
    {
        private Vector3 _velocity;
        private Vector3 _torque;

        public Vector3 Velocity => _velocity;

        public Vector3 Torque => _torque;

        public void Initialize(Vector3 velocity, Vector3 torque, GameObject originator)
        {
            _velocity = velocity;
            _torque = torque;
        }
    }
}

namespace Opsive.UltimateCharacterController.Objects.CharacterAssist
{
    public abstract class ItemPickupBase : MonoBehaviour
    {
        public abstract ItemIdentifierAmount[] GetItemDefinitionAmounts();

        protected virtual bool DoItemIdentifierPickupInternal(GameObject character, InventoryBase inventory, int slotID, bool immediatePickup,
            bool forceEquip)
        {
            bool pickedUp = false;
            foreach (ItemIdentifierAmount amount in GetItemDefinitionAmounts())
            {
                pickedUp |= inventory.AddItemIdentifierAmount(amount.ItemIdentifier, amount.Amount);
            }

            return pickedUp;
        }

        public virtual void DestroyPickup() => gameObject.SetActive(false);
    }

    public class ItemPickup : ItemPickupBase
    {
        [SerializeField] protected ItemIdentifierAmount[] m_ItemDefinitionAmounts = new ItemIdentifierAmount[0];

        public override ItemIdentifierAmount[] GetItemDefinitionAmounts() => m_ItemDefinitionAmounts;
    }
}
