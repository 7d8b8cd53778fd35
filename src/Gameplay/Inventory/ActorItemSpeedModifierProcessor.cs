/*
 * Reshapes the actor's network input each tick while an item is held, using that item's data: the
 * speed change id, movement and look scaling, and buttons that are forced on or blocked.
 */
using Fusion;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.Utils.Extensions;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Inventory
{
    public class ActorItemSpeedModifierProcessor : ActorNetworkComponent, IActorNetworkInputWriter
    {
        public void WriteInput(ref ActorNetworkInput input)
        {
            if (!Actor.Inventory.IsHoldingItem)
                return;

            var item = Actor.Inventory.HeldItem;

            // Only a positive id replaces the input's SpeedChangeId; 0 or below leaves it
            // unchanged.
            if (item.Data.SpeedChangeId > 0)
            {
                input.SpeedChangeId = item.Data.SpeedChangeId;
            }
            
            // A y of zero or more counts as forward; e.g. (0.5, -1) with strafe 0.8 and backward
            // 0.5 becomes (0.4, -0.5).
            if (input.MoveDirection.y >= 0)
            {
                input.MoveDirection = new Vector2(input.MoveDirection.x * item.Data.StrafeMovementMultiplier, input.MoveDirection.y * item.Data.ForwardMovementMultiplier);
            }
            
            else
            {
                input.MoveDirection = new Vector2(input.MoveDirection.x * item.Data.StrafeMovementMultiplier, input.MoveDirection.y * item.Data.BackwardMovementMultiplier);
            }

            input.LookRotationDelta *= item.Data.RotationSpeedMultiplier;

            if (item.Data.ForceInputActions.IsNotNullOrEmpty())
            {
                foreach (var buttonAction in item.Data.ForceInputActions)
                {
                    input.Actions.Set(buttonAction.NetworkButtonId, true);
                }
            }           
            
            // Disabled actions are applied after forced ones, so a button listed in both ends up
            // false.
            if (item.Data.DisableInputActions.IsNotNullOrEmpty())
            {
                foreach (var buttonAction in item.Data.DisableInputActions)
                {
                    input.Actions.Set(buttonAction.NetworkButtonId, false);
                }
            }
        }
    }
}
