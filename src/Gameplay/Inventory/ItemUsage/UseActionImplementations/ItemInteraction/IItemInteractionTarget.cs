/*
 * An interaction target for items: it tests whether an item can interact with it, fills primary
 * and secondary action context info, and performs the interaction.
 */
using Bralezo.Scripts.Gameplay.UI.PlayerActions;
using Bralezo.Scripts.Utils;

namespace Bralezo.Scripts.Gameplay.Inventory.ItemUsage.UseActionImplementations.ItemInteraction {
    public interface IItemInteractionTarget : IUnityObject
    {
        bool CanInteractWith(Item item);

        void UpdateActionContextInfo(Item item, PlayerActionContextInfo primary, PlayerActionContextInfo secondary);

        void PerformInteraction(Item item);
    }
}
