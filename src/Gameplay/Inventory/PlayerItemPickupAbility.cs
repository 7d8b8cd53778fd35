/*
 * Lets the player pick up the networked item they are looking at. The input-authority client
 * checks the look target, requests the pickup locally, records the tick and sends the item with
 * its activation sequence id to the state authority by RPC. SimulateAbilityStatus repeats the
 * local request when that tick is simulated again. On a state authority that is not the owner, a
 * stored sequence id lets CanStartAbility accept the owner's start without re-running the look and
 * inventory checks, and OnAbilityStarted then clears it.
 */
using Fusion;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.CharacterController.Abilities;
using Bralezo.Scripts.CharacterController.Detectables;
using Bralezo.Scripts.Gameplay.UI.PlayerActions;
using Bralezo.Scripts.Utils.Extensions;

namespace Bralezo.Scripts.Gameplay.Inventory
{
    public partial class PlayerItemPickupAbility : InputActionActorAbility<ActorController>
    {
        private ActorLookDetector LookDetector => Actor.LookAt;
        private ActorInventory PlayerInventory => Actor.Inventory;

        /// <summary>
        /// -1 means no owner RPC is pending.
        /// </summary>
        private int _rpcActivationSequenceId = -1;

        private int _predictedPickupTick = -1;
        private Item _predictedPickupItem;

        public override bool CanStartAbility()
        {
            if (!base.CanStartAbility())
            {
                return false;
            }

            // A state authority serving a remote owner trusts the pending RPC instead of its own
            // look detector, which may not match the owner's view.
            if (HasStateAuthority && !HasInputAuthority && _rpcActivationSequenceId >= 0)
            {
                return true;
            }
            
            if (PlayerInventory.IsHoldingItem)
            {
                return false;
            }
            
            if (!LookDetector.DetectedObject.IsValidNetworkObject(out Item item))
            {
                return false;
            }

            return item.CanBePickedUp;
        }

        protected override void OnAbilityStarted()
        {
            _rpcActivationSequenceId = -1;
            
            // Only the owner (remote or local) should execute this method
            if (!HasInputAuthority)
            {
                return;
            }

            // The RPC carries the item itself, so the state authority acts on what the owner saw.
            if (LookDetector.DetectedObject is Item item)
            {
                _predictedPickupTick = (int)Runner.Tick;
                _predictedPickupItem = item;
                PlayerInventory.RequestPickupItem(item);
                RPC_RequestPickupItem(item, NetworkedAbilityState.ActivationSequenceId);
            }
        }

        /// <summary>
        /// The owner's pickup reaches the state authority, which applies it (the inventory checks it)
        /// and marks the owner's start as pending for CanStartAbility.
        /// </summary>
        [Rpc(RpcSources.InputAuthority, RpcTargets.StateAuthority)]
        private void RPC_RequestPickupItem(Item item, int activationSequenceId)
        {
            _rpcActivationSequenceId = activationSequenceId;
            PlayerInventory.RequestPickupItem(item);
        }

        protected override void SimulateAbilityStatus()
        {
            if (!HasInputAuthority || Runner.Tick != _predictedPickupTick || _predictedPickupItem == null)
            {
                return;
            }

            PlayerInventory.RequestPickupItem(_predictedPickupItem);
        }

        protected override void UpdateAbilityStatus()
        {
            // The ability ends on the first update where CanStopAbility allows it.
            if (CanStopAbility())
            {
                StopAbility();
            }
        }

        public override void PrepareForDisplay(PlayerActionContextInfo actionInfo, DetectableObjectContextInfo detectableInfo)
        {
            base.PrepareForDisplay(actionInfo, detectableInfo);

            // A suspicious item's Good highlight is downgraded to Bad, so the prompt shows that
            // picking it up carries risk.
            if (detectableInfo.HighlightMode == Gameplay.UI.Detectables.DetectableHighlightMode.Good && detectableInfo.IsSuspicious)
            {
                detectableInfo.HighlightMode = Gameplay.UI.Detectables.DetectableHighlightMode.Bad;
            }
        }
    }
}
