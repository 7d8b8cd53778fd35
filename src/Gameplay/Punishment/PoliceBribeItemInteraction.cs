/*
 * Lets an NPC police actor be bribed. Another actor sees the NPC as "Police" only while holding
 * the configured bribe item, and the NPC accepts only that item. Handing it over stops the NPC and
 * makes it leave after a delay with the donut animation.
 */
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.CharacterController.Detectables;
using Bralezo.Scripts.CharacterController.NPC;
using Bralezo.Scripts.Gameplay.Characters.Brain.Common;
using Bralezo.Scripts.Gameplay.Inventory;
using Bralezo.Scripts.Gameplay.Inventory.ItemUsage.UseActionImplementations.ItemInteraction;
using Bralezo.Scripts.Gameplay.UI.PlayerActions;
using Bralezo.Scripts.Utils;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Punishment
{
    public class PoliceBribeItemInteraction : ActorNetworkComponent<NpcActor>,
        IDetectableObjectDelegate,
        IItemInteractionTarget,
        IUnityObject
    {
        [SerializeField] private ItemData _bribe;

        [SerializeField] private float _delayBeforeLeaving = 2;

        public bool CanBeDetected(ActorController actor)
        {
            // The NPC never detects itself, but any other actor can.
            return actor != Actor;
        }

        public void UpdateDetectableObjectContextInfo(DetectableObjectContextInfo contextInfo)
        {
            // If the viewing actor is not holding the bribe, the context info is left exactly as
            // it came in.
            if (!contextInfo.Actor.Inventory.IsHoldingItemOfType(_bribe))
                return;

            contextInfo.IsVisible = true;
            contextInfo.DisplayName = $"Police";
        }

        public bool CanInteractWith(Item item)
        {
            // Only items whose data is the configured bribe asset qualify.
            return item.Data == _bribe;
        }

        public void UpdateActionContextInfo(Item item, PlayerActionContextInfo primary, PlayerActionContextInfo secondary)
        {
            primary.DisplayStyle = PlayerActionContextInfoStyle.Possible;
        }

        public void PerformInteraction(Item item)
        {
            Actor.StopMovement();
            // Looks up LeaveNpcBehaviour on the actor or its children and passes the serialized
            // delay (2 s by default). Nothing here touches the handed item.
            Actor.GetComponentInChildren<LeaveNpcBehaviour>().Leave(_delayBeforeLeaving, LeaveNpcBehaviour.LeaveAnimationId.Donut);
        }
    }
}
