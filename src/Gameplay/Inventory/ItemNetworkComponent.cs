/*
 * Base class for networked item parts: in Awake it finds the owning Item and
 * ItemAnimatorStateSetter in its parents, inactive ones included, then calls OnAwake, which
 * subclasses override in place of Awake.
 */
using Fusion;

namespace Bralezo.Scripts.Gameplay.Inventory
{
    public abstract class ItemNetworkComponent : NetworkBehaviour
    {
        public Item Item { get; private set; }
        public ItemAnimatorStateSetter ItemAnimatorStateSetter { get; private set; }

        private void Awake()
        {
            Item = GetComponentInParent<Item>(true);
            ItemAnimatorStateSetter = GetComponentInParent<ItemAnimatorStateSetter>(true);

            OnAwake();
        }

        protected virtual void OnAwake()
        {
        }
    }
}
