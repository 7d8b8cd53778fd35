/*
 * Runs an alive customer NPC's top-level behaviour on each network tick. It first derives worried,
 * searching, hunting and panic flags from party and suspicion data. It then reads the flags to
 * choose which state of its own machine should run. The machine is created when child state
 * machines are collected, so that must happen before the first FixedUpdateNetwork.
 */
using System.Collections.Generic;
using Bralezo.Scripts.CharacterController.NPC;
using Bralezo.Scripts.CharacterController.StatusEffects;
using Bralezo.Scripts.Gameplay.Characters.Brain.Customer;
using Bralezo.Scripts.Gameplay.Characters.Roles;
using Fusion;
using Fusion.Addons.FSM;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters.Brain.Common
{
    public class CommonNpcBehaviour: NetworkBehaviour, IChildStateMachineOwner
    {
        [SerializeField] private Roles.Customer _customer;
        [SerializeField] private StatusEffectConfiguration _worriedStatusEffect;
        [SerializeField] private float _timeBeforeStartingToSearch = 5f;
        [Space]
        [SerializeField] private CustomerNpcBehaviour _customerBehaviour;
        [SerializeField] private PanicNpcBehaviour _panicNpcState;
        [SerializeField] private SearchingNpcBehaviour _searchingNpcState;
        [SerializeField] private InvestigateNpcBehaviour _investigateNpcBehaviour;
        [SerializeField] private HuntingNpcBehaviour _huntingNpcBehaviour;
        [SerializeField] private LeaveNpcBehaviour _leaveBehaviour;
        [SerializeField] private HypnotizedNpcBehaviour _hypnotizedNpcBehaviour;
        
        private NpcBehaviourMachine _brain;
        private NpcActor Actor => _customer.Actor;

        public void OnCollectChildStateMachines(List<IStateMachine> stateMachines)
        {
            // This array is the set of states the machine owns. Which one runs each tick is
            // decided by the calls in FixedUpdateNetwork, not by this order.
            _brain = new NpcBehaviourMachine("Common NPC Behaviour", _customer, new NpcBehaviourState[]
            {
                _leaveBehaviour,
                _customerBehaviour,
                _panicNpcState,
                _searchingNpcState,
                _investigateNpcBehaviour,
                _huntingNpcBehaviour,
                _hypnotizedNpcBehaviour,
            });
            stateMachines.Add(_brain);
        }

        public override void FixedUpdateNetwork()
        {
            UpdateCustomerFlags();
            
            // ForcedLeaving skips every other check and forces the leave state over whatever is
            // running.
            if (_customer.HasFlag(NpcBehaviourFlags.ForcedLeaving))
            {
                _brain.ForceActivateState<LeaveNpcBehaviour>();
            }
            else
            {
                // The other states are requested in this fixed order each tick. A request only
                // takes effect if the machine and that state's own entry checks allow it.
                _brain.TryActivateState<HypnotizedNpcBehaviour>();
                _brain.TryActivateState<HuntingNpcBehaviour>();
                _brain.TryActivateState<PanicNpcBehaviour>();
                _brain.TryActivateState<SearchingNpcBehaviour>();
                // Investigation is switched on while the customer is Investigating or Curious, and
                // off otherwise.
                _brain.TryToggleState(_investigateNpcBehaviour, _customer.HasAnyFlag(NpcBehaviourFlags.Investigating | NpcBehaviourFlags.Curious));
                
                // Once WantsFood is cleared, for example by paying in PayAndLeaveState, the
                // customer is steered towards leaving.
                if (_customer.HasFlag(NpcBehaviourFlags.WantsFood))
                {
                    _brain.TryActivateState<CustomerNpcBehaviour>();
                }
                else
                {
                    _brain.TryActivateState<LeaveNpcBehaviour>();
                }
            }
        }
        
        private void UpdateCustomerFlags()
        {
            // Worry starts only after a party member has been missing for 5 seconds, measured as
            // ticks since the last member left times the tick length. For example, 300 ticks at
            // 1/60 s gives 5 s.
            if (Actor.Party.HasMissingMembers
                && !_customer.HasFlag(NpcBehaviourFlags.Worried)
                && ((int)Runner.Tick - Actor.Party.LastMemberLeftTick) * Runner.DeltaTime >= 5f)
            {
                _customer.SetFlag(NpcBehaviourFlags.Worried, true);
            }
            
            if (_customer.HasFlag(NpcBehaviourFlags.Worried))
            {
                var worriedStatusEffect = _customer.Actor.StatusEffects.Get(_worriedStatusEffect);
                if (worriedStatusEffect == null)
                {
                    // A customer who is already searching gets the effect with -1 as its duration
                    // argument instead of _timeBeforeStartingToSearch.
                    if (_customer.HasFlag(NpcBehaviourFlags.Searching))
                    {
                        worriedStatusEffect = _customer.Actor.StatusEffects.Add(_worriedStatusEffect, -1);
                    }
                    else
                    {
                        worriedStatusEffect = _customer.Actor.StatusEffects.Add(_worriedStatusEffect,  _timeBeforeStartingToSearch);
                    }
                }
                
                // Searching is raised once the worried effect reports active, and this method only
                // ever sets the flag, never clears it.
                if (worriedStatusEffect.IsActive(Runner))
                {
                    _customer.SetFlag(NpcBehaviourFlags.Searching, true);
                }
            }
            else
            {
                _customer.Actor.StatusEffects.Remove(_worriedStatusEffect);
            }

            // At full suspicion a hunter starts hunting. Any other NPC sets Panicked on every
            // active member of its party.
            if (_customer.Actor.Suspicion.CurrentSuspicionLevel >= 1f)
            {
                if (_customer.HasTrait<HunterTrait>())
                {
                    _customer.SetFlag(NpcBehaviourFlags.Hunting, true);
                }
                else
                {
                    foreach (var member in Actor.Party.ActiveMembers)
                    {
                        member.SetFlag(NpcBehaviourFlags.Panicked, true);
                    }
                }
            }
        }
    }
}
