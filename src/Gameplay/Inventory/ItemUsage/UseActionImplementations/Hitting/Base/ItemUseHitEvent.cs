/*
 * A game event that records which actor and which item were involved in an item-use hit; both are
 * set once, in the constructor.
 */
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.Gameplay.GameEvents;

namespace Bralezo.Scripts.Gameplay.Inventory.ItemUsage.UseActionImplementations.Hitting.Base
{
    public class ItemUseHitEvent : GameEvent
    {
        public ItemUseHitEvent(ActorController actor, Item item)
        {
            Actor = actor;
            Item = item;
        }

        public ActorController Actor { get; }
        public Item Item { get; }
    }
}
