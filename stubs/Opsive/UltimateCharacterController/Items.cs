// Stand-in for UCC's character items, item slots and item actions (plain: an item holds its definition,
// drop prefab and visibility; actions only expose the hooks callers override; nothing is used or animated).
using System;
using Opsive.Shared.Inventory;
using Opsive.Shared.StateSystem;
using Opsive.UltimateCharacterController.Character.Abilities.Items;
using Opsive.UltimateCharacterController.Inventory;
using Opsive.UltimateCharacterController.Items.Actions.Modules.Melee;
using UnityEngine;

namespace Opsive.UltimateCharacterController.Items
{
    public class CharacterItem : StateBehavior
    {
        [SerializeField] protected ItemDefinitionBase m_ItemDefinition;
        [SerializeField] protected GameObject m_DropPrefab;

        internal bool VisibleObjectActive { get; private set; }

        public ItemDefinitionBase ItemDefinition => m_ItemDefinition;

        // An item type is its own identifier.
        public IItemIdentifier ItemIdentifier => m_ItemDefinition as IItemIdentifier;

        // The character is the object that holds the item's inventory.
        public GameObject Character => GetComponentInParent<InventoryBase>(true)?.gameObject;

        public GameObject DropPrefab => m_DropPrefab;

        /// <summary>
        /// This returns the first PerspectiveItem under the item, with no check that it is the
        /// third-person one, while UCC keeps separate first- and third-person perspective items.
        /// </summary>
        public PerspectiveItem ThirdPersonPerspectiveItem => GetComponentInChildren<PerspectiveItem>(true);

        /// <summary>
        /// Only the flag changes here: checkForEquipped and setRuntimeVisibility are ignored, and
        /// no object is shown or hidden, whereas UCC activates or deactivates the item's visible
        /// objects.
        /// </summary>
        public void SetVisibleObjectActive(bool active, bool checkForEquipped, bool setRuntimeVisibility) => VisibleObjectActive = active;

        // The item leaves the inventory's slots and is no longer shown.
        public void Remove()
        {
            GetComponentInParent<InventoryBase>(true)?.RemoveActiveCharacterItem(this);
            VisibleObjectActive = false;
        }
    }

    public class PerspectiveItem : StateBehavior
    {
    }

    public class CharacterItemSlot : MonoBehaviour
    {
        [SerializeField] protected int m_ID;

        public int ID => m_ID;
    }
}

namespace Opsive.UltimateCharacterController.Items.Actions
{
    public class CharacterItemAction : StateBehavior
    {
    }

    public class UsableAction : CharacterItemAction
    {
        public void UseItem()
        {
        }

        public virtual void StartItemUse(Use useAbility)
        {
        }
    }

    public class MeleeAction : UsableAction
    {
        public virtual void OnActiveAttackStart(MeleeAttackData attackData)
        {
        }

        public virtual void OnActiveAttackComplete(MeleeAttackData attackData)
        {
        }
    }

    public class MagicUseDataStream
    {
    }

    public class MeleeUseDataStream
    {
    }

    public class ShootableUseDataStream
    {
    }

    public class ThrowableUseDataStream
    {
    }
}

namespace Opsive.UltimateCharacterController.Items.Actions.Impact
{
    public class ImpactCallbackContext
    {
    }
}

namespace Opsive.UltimateCharacterController.Items.Actions.Modules
{
    [Serializable]
    public class ActionModule
    {
    }

    [Serializable]
    public class ActionModuleGroupBase
    {
    }
}

namespace Opsive.UltimateCharacterController.Items.Actions.Modules.Melee
{
    public class MeleeAttackData
    {
    }

    [Serializable]
    public class MeleeAttackModule : ActionModule
    {
    }

    public class MeleeImpactCallbackContext : Impact.ImpactCallbackContext
    {
    }
}

namespace Opsive.UltimateCharacterController.Items.Actions.Modules.Shootable
{
    [Serializable]
    public class ShootableReloaderModule : ActionModule
    {
    }

    public class ShootableImpactCallbackContext : Impact.ImpactCallbackContext
    {
    }
}
