/*
 * A held-item action that harvests an actor once the user has aimed at it for _harvestTime
 * seconds. StartUse marks the action busy. On every forward network tick where the holder has
 * input authority, the timer grows while the action is busy and the user looks at an actor the
 * sibling ItemHitKillActor can hit. The timer restarts when that target changes. On reaching the
 * limit it hits the target through HitSomething and clears the busy state. StopUse only clears the
 * flag, and UpdateActionContextInfo shows progress to the local player.
 */
using Fusion;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.Gameplay;
using Bralezo.Scripts.Gameplay.Inventory;
using Bralezo.Scripts.Gameplay.Inventory.ItemUsage;
using Bralezo.Scripts.Gameplay.Inventory.ItemUsage.UseActionImplementations.Hitting;
using Bralezo.Scripts.Gameplay.Inventory.ItemUsage.UseActionImplementations.Hitting.Base;
using Bralezo.Scripts.Gameplay.UI.PlayerActions;
using UnityEngine;

 namespace Bralezo.Scripts
{
[RequireComponent(typeof(ItemHitKillActor))]
public class ItemUseHarvestActor : ItemNetworkComponent, IItemUseAction
{
	[Space]
	[SerializeField] private ItemActionContextInfoSettings _actionInfoSettings;
	[SerializeField] private ItemActionContextInfoSettings _actionInfoSettingsLookingAtTarget;

	[SerializeField] private float _harvestTime;
	private float _currentHarvestTime = 0;

	private ActorController _itemUsingActor;
	private ActorController _harvestedActor;
	private ItemHitKillActor _hitKillActor;

	public bool IsStoppable => true;
	public bool IsPossible => true;

	public NetworkBehaviourId NetworkBehaviourId => Id;

	public bool IsBusy { get; private set; }

    protected override void OnAwake()
    {
        _hitKillActor = GetComponent<ItemHitKillActor>();
    }

    public void StartUse(ActorController actor)
	{
		_itemUsingActor = actor;

		if (IsLookingAtKillableActor(_itemUsingActor, out _harvestedActor))
		{
			_harvestedActor = actor;
		}
		else
		{
			_harvestedActor = null;
		}

		IsBusy = true;
	}

	public override void FixedUpdateNetwork()
	{
		// Resimulated ticks are skipped, so the timer advances only once per tick.
		if (Runner.IsResimulation)
			return;

		if (!Item.IsHeld || !Item.CurrentItemHolder.HasInputAuthority)
			return;

		// Looking away pauses the timer without resetting it, so returning to the same actor
		// continues the count.
		if (IsBusy && IsLookingAtKillableActor(_itemUsingActor, out var lookingAtActor))
		{
			if (lookingAtActor != _harvestedActor)
			{
				_harvestedActor = lookingAtActor;
				_currentHarvestTime = 0;
			}

			_currentHarvestTime += Runner.DeltaTime;
			if (_currentHarvestTime >= _harvestTime)
			{
				_currentHarvestTime = 0;
				HarvestCurrentActor();
				IsBusy = false;
			}
		}

	}

	private void HarvestCurrentActor()
	{
		// The target is checked again at the moment of harvest and nothing happens if the check
		// fails.
		if (!IsLookingAtKillableActor(_itemUsingActor, out var lookingAtActor)) return;


		_hitKillActor.HitSomething(new ItemUseHitData(lookingAtActor.gameObject, _itemUsingActor.LookAt.RaycastPoint,
			_itemUsingActor.LookAt.RaycastHitNormal));
	}

    public void StopUse()
    {
		IsBusy = false;
    }

    public void StartUseRender(ActorController actor)
	{
		ItemAnimatorStateSetter.SetItemState(ItemAnimatorState.Bayonet);
	}

	public void StopUseRender()
	{
		ItemAnimatorStateSetter.SetItemState(ItemAnimatorState.Idle);
	}

	private bool IsLookingAtKillableActor(ActorController lookingActor, out ActorController actorBeingLookedAt)
	{
		var lookingActorLookAt = lookingActor.LookAt;
		// Finds an ActorController on the hit object or any of its parents.
		actorBeingLookedAt = lookingActorLookAt.RaycastObject?.GetComponentInParent<ActorController>();

	    if (actorBeingLookedAt != null)
	    {
		    if (_hitKillActor.CanBeHit(new ItemUseHitData(
			        actorBeingLookedAt.gameObject, 
			        lookingActorLookAt.RaycastPoint,
			        lookingActorLookAt.RaycastHitNormal)))
		    {
			    return true;
		    }

			// The out value is cleared, so a caller never receives an actor that cannot be hit.
			actorBeingLookedAt = null;

			return false;
	    }

	    return false;
	}

	public void UpdateActionContextInfo(
		PlayerActionContextInfo primary,
		PlayerActionContextInfo secondary
	)
	{
		if (IsLookingAtKillableActor(GameManager.LocalPlayer, out _))
		{
			_actionInfoSettingsLookingAtTarget.Apply(primary, secondary);
			primary.DisplayStyle = PlayerActionContextInfoStyle.Possible;

			if (IsBusy)
            {
				primary.DisplayStyle = PlayerActionContextInfoStyle.Active;

				primary.IsOnCooldown = true;
				// Example: 0.5 s into a 2 s harvest gives 0.25.
				primary.NormalizedCooldown = _currentHarvestTime / _harvestTime;
            }
			else
            {
				primary.IsOnCooldown = false;
				primary.NormalizedCooldown = 0;
            }

			return;
		}

		// Any time the local player is not aiming at a hittable actor, the default prompt settings
		// are shown.
		_actionInfoSettings.Apply(primary, secondary);
	}
}
}
