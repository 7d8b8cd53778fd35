/*
 * Cleans whatever the using actor is looking at for as long as the broom is in use. StartUse and
 * StopUse only toggle IsBusy. The cleaning itself happens in FixedUpdateNetwork, on the state
 * authority and only during forward ticks, with an amount scaled by the tick length. The render
 * callbacks switch the item's animator state, and the context info shows a Clean prompt with
 * cleaning progress for the local player's target.
 */
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.CharacterController.Detectables;
using Bralezo.Scripts.Gameplay.Health.Blood;
using Bralezo.Scripts.Gameplay.UI.PlayerActions;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Inventory.ItemUsage.UseActionImplementations
{
	[RequireComponent(typeof(ItemAnimatorStateSetter))]
	public class ItemUseBroomSweep : ItemNetworkComponent, IItemUseAction
	{
		[Space]
		[SerializeField]
		private ItemActionContextInfoSettings _actionInfoSettings;
		[SerializeField]
		private float _cleanSpeed;
		
		private ActorController _itemUsingActor;
		
		public Fusion.NetworkBehaviourId NetworkBehaviourId => Id;

		public bool IsStoppable => true;

		public bool IsPossible => true;

		public bool IsBusy { get; private set; }

		public void StartUse(ActorController actor)
		{
			_itemUsingActor = actor;
			IsBusy = true;
		}

		public override void FixedUpdateNetwork()
		{
			// Skipping resimulated ticks keeps the same tick from cleaning more than once.
			if (!HasStateAuthority || !Runner.IsForward)
				return;

			if (!IsBusy || _itemUsingActor == null)
				return;

			IDetectableObject lookAtObject = _itemUsingActor.LookAt.DetectedObject;
			if (lookAtObject is ICleanable cleanable && cleanable.CanBeCleaned && lookAtObject.NetworkBehaviourId.Object.IsValid)
				cleanable.Clean(_cleanSpeed * Runner.DeltaTime);
		}
		
		public void StopUse()
		{
			IsBusy = false;
		}

		public void StartUseRender(ActorController actor)
		{
			ItemAnimatorStateSetter.SetItemState(ItemAnimatorState.ItemUsed);
		}

		public void StopUseRender()
		{
			ItemAnimatorStateSetter.SetItemState(ItemAnimatorState.Idle);
		}

		public void UpdateActionContextInfo(PlayerActionContextInfo primary, PlayerActionContextInfo secondary)
		{
			_actionInfoSettings.Apply(primary, secondary);
			
			// The prompt checks the local player's look target rather than that of the using
			// actor.
			IDetectableObject lookAtObject = GameManager.LocalPlayer.LookAt.DetectedObject;
			if (lookAtObject is ICleanable cleanable && cleanable.CanBeCleaned && lookAtObject.NetworkBehaviourId.Object.IsValid)
			{
				primary.Label = "Clean";
				primary.DisplayStyle = PlayerActionContextInfoStyle.Possible;
				if (IsBusy)
				{
					primary.DisplayStyle = PlayerActionContextInfoStyle.Active;
					primary.IsOnCooldown = true;
					// The progress display reuses the cooldown fields to show the target's
					// displayed cleaned amount.
					primary.NormalizedCooldown = cleanable.DisplayedAmountCleaned;
				}
				else
				{
					primary.IsOnCooldown = false;
					primary.NormalizedCooldown = 0;
				}
			}
		}

	}
}
