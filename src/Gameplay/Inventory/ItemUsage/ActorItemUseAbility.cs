/*
 * Runs the held item's use actions as a networked actor ability. When the held item changes, it
 * collects every IItemUseAction under that item, sorted by UseOrder, along with its optional
 * cooldown component. Each status update refreshes all actions and picks the last possible one as
 * the action to run. Starting records that action's behaviour id and the held item in networked
 * state, and the render callbacks look the action up again from that id. Stopping starts the
 * item's cooldown, which blocks a restart until the networked timer expires and is shown in the
 * secondary context info.
 */
using System;
using System.Collections.Generic;
using Fusion;
using Bralezo.Scripts.CharacterController.Abilities;
using Bralezo.Scripts.Gameplay.UI.PlayerActions;
using Bralezo.Scripts.Utils.Extensions;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Inventory.ItemUsage
{
    public class ActorItemUseAbility : InputActionActorAbility<CharacterController.ActorController>
    {
        [Networked, UnitySerializeField]
        private TickTimer ItemUseCooldownTimer { get; set; }
        [Networked, UnitySerializeField]
        private Item LastItemUsed { get; set; }
        [Networked]
        private NetworkBehaviourId LastActionExecutedId { get; set; }
        /// <summary>
        /// This is resolved through the runner on every access; it is null when the id no longer
        /// maps to a behaviour that implements the interface.
        /// </summary>
        IItemUseAction ActionBeingExecuted => IItemUseAction.Get(Runner, LastActionExecutedId);

        private IItemUseAction _actionToExecute;
        private IItemUseAction _renderedAction;
        private readonly List<IItemUseAction> _possibleActions = new List<IItemUseAction>();
        private IItemUseCooldown _itemCooldown;

        /// <summary>
        /// A timer that was never started counts as not on cooldown, so assigning TickTimer.None
        /// both clears and disables the cooldown.
        /// </summary>
        private bool IsOnCooldown => !ItemUseCooldownTimer.ExpiredOrNotRunning(Runner);
        private ActorInventory Inventory => Actor.Inventory;
        /// <summary>
        /// The timer only reports remaining time, so the full duration is kept here as the
        /// denominator of the normalized cooldown.
        /// </summary>
        private float _localCooldownDuration;

        [SerializeField]
        private PlayerActionContextInfoSettings _secondaryActionContextInfoSettings;
        private readonly PlayerActionContextInfo _secondaryContextInfo = new PlayerActionContextInfo();

        protected override void InitializeAbility()
        {
            base.InitializeAbility();
            Inventory.HeldItemChanged += Inventory_HeldItemChanged;
        }

        public override void Spawned()
        {
            // The handler is replayed for the item already held, so the action list exists before
            // any change event arrives.
            Inventory_HeldItemChanged(Inventory.HeldItem);
            base.Spawned();
        }

        private void OnDestroy()
        {
            Inventory.HeldItemChanged -= Inventory_HeldItemChanged;
        }

        public override bool CanStartAbility()
        {
            if (!base.CanStartAbility())
                return false;

            if (IsOnCooldown)
                return false;
            
            // The property pattern also rejects a null action.
            return _actionToExecute is {IsPossible: true};
		}

        public override bool CanStopAbility()
        {
            if (!base.CanStopAbility()) return false;
            
            return _actionToExecute is {IsStoppable: true};
        }

        protected override void UpdateAbilityStatus()
        {
            foreach (IItemUseAction action in _possibleActions)
            {
                action.UpdateUseStatus(Actor);
            }

            // A busy action keeps the ability running with its current choice locked, even though
            // all actions were refreshed above.
            if (IsAbilityActive && _actionToExecute is {IsBusy: true})
                return;

            // An active ability that is not busy is stopped if allowed; if it cannot be stopped,
            // the method returns and keeps the current action.
            if (IsAbilityActive)
                if (CanStopAbility())
                    StopAbility();
                else
                    return;
            
            _actionToExecute = null;

            // The loop has no break, so a later possible action overwrites an earlier one and the
            // highest UseOrder wins; with orders 0 and 1 both possible, the order-1 action is
            // picked.
            for (int i = 0; i < _possibleActions.Count; i++)
            {
                if (!_possibleActions[i].IsPossible) continue;
                _actionToExecute = _possibleActions[i];
            }
        }

        protected override void OnAbilityStarted()
        {
            if (_actionToExecute == null)
                return;
            
            // The timer is cleared first, so any cooldown can only come from stopping this use.
            ItemUseCooldownTimer = TickTimer.None;
            LastActionExecutedId = _actionToExecute.NetworkBehaviourId;
            LastItemUsed = Inventory.HeldItem;
            _actionToExecute.StartUse(Actor);
        }

        protected override void OnAbilityStopped()
        {
            if (_actionToExecute != null)
            {
                // The cooldown is started before the action is told to stop and before the
                // reference is dropped.
                StartCooldownIfNecessary();
                _actionToExecute.StopUse();
                _actionToExecute = null;
            }
        }

        protected override void OnAbilityStartedRender()
        {
            // The render side reads the networked id instead of _actionToExecute, so the rendered
            // action follows networked state rather than the local selection.
            _renderedAction = ActionBeingExecuted;
            _renderedAction?.StartUseRender(Actor);
        }

        protected override void OnAbilityStoppedRender()
        {
            // The action is cached and the field cleared before the call; IsValidUnityObject skips
            // a null or destroyed action.
            IItemUseAction stoppedUseAction = _renderedAction;
            _renderedAction = null;
            
            if (stoppedUseAction.IsValidUnityObject())
                stoppedUseAction.StopUseRender();
        }

        private void Inventory_HeldItemChanged(Item itemHeld)
        {
            // An active use of the old item is stopped before its action list is replaced.
            if (IsAbilityActive)
                StopAbility();

            // Switching items drops the previous item's cooldown, also the one that stopping its
            // use has just started.
            ItemUseCooldownTimer = TickTimer.None;
                
            if (Inventory.HeldItem != null)
            {
                // The list overload of GetComponentsInChildren replaces the list's contents, which
                // discards the previous item's actions.
                Inventory.HeldItem.GetComponentsInChildren(_possibleActions);
                // List.Sort is not stable, so actions with equal UseOrder have no fixed relative
                // order.
                _possibleActions.Sort((l, r) => l.UseOrder.CompareTo(r.UseOrder));
                _itemCooldown = Inventory.HeldItem.GetComponent<IItemUseCooldown>();
            }
            else
            {
                _possibleActions.Clear();
                _itemCooldown = null;
            }
        }

        private void StartCooldownIfNecessary()
        {
            if (_itemCooldown != null)
            {
                // An item with no IItemUseCooldown component gets no cooldown at all.
                ItemUseCooldownTimer = TickTimer.CreateFromSeconds(Runner, _itemCooldown.CooldownInSeconds);
                _localCooldownDuration = _itemCooldown.CooldownInSeconds;
            }
        }

        public override void RegisterActionContextInfo(List<PlayerActionContextInfo> contextInfoList)
        {
            base.RegisterActionContextInfo(contextInfoList);
            if (_secondaryActionContextInfoSettings.ShowContextInfo)
            {
                _secondaryContextInfo.Provider = this;
                // The secondary entry reuses the primary entry's input binding.
                _secondaryContextInfo.InputActionConfig = ContextInfo.InputActionConfig;
                _secondaryActionContextInfoSettings.InitializeMissingLabels();
                contextInfoList.Add(_secondaryContextInfo);
            }
        }

        public override void UpdateActionContextInfo()
        {
            base.UpdateActionContextInfo();
            _secondaryActionContextInfoSettings.Apply(_secondaryContextInfo, GetActionContextInfoDisplayStyle());

            if (IsOnCooldown && _secondaryActionContextInfoSettings.ShowCooldown)
            {
                _secondaryContextInfo.IsOnCooldown = true;
                // For example, 1.5 s remaining of a 3 s cooldown gives 0.5; a null remaining time
                // counts as 0.
                _secondaryContextInfo.NormalizedCooldown = (ItemUseCooldownTimer.RemainingTime(Runner) ?? 0f) / _localCooldownDuration;
            }
            else
            {
                _secondaryContextInfo.IsOnCooldown = false;
                _secondaryContextInfo.NormalizedCooldown = 0;
            }
            
            if (_actionToExecute != null)
            {
                _actionToExecute.UpdateActionContextInfo(ContextInfo, _secondaryContextInfo);
            }
            else
            {
                // With no selected action, both entries are hidden.
                ContextInfo.DisplayStyle = PlayerActionContextInfoStyle.Hidden;
                _secondaryContextInfo.DisplayStyle = ContextInfo.DisplayStyle;
            }
        }
    }
}
