/*
 * Base class for optional customer activities tied to a trait category. CanEnterState rolls for
 * the activity at most once per TickRate ticks per NPC. The roll only counts if the trait allows
 * another run, enough time has passed and the trait coordinator lets the NPC claim the category.
 * Entering claims the category; exiting releases it and starts the cooldown.
 */
using System;
using System.Collections.Generic;
using Bralezo.Scripts.CharacterController.StatusEffects;
using UnityEngine;
using Bralezo.Scripts.Gameplay.Characters.Traits;
using Bralezo.Scripts.Gameplay.RegisteredObjects;
using Bralezo.Scripts.Gameplay.RestaurantDomain;
using Bralezo.Scripts.Gameplay.Characters.Brain.Common;
using Fusion;
using Fusion.Addons.FSM;

namespace Bralezo.Scripts.Gameplay.Characters.Brain.Customer
{
    [Serializable]
    public abstract class NpcActivityState : NpcBehaviourState<CustomerNpcBehaviour>
    {
        [SerializeField] private NpcTraitCategory _traitCategory;
        [SerializeField, Tooltip("To be used in case state is forced without npc having the trait.")]
        private NpcActivityTrait _fallbackTrait;

        protected NpcActivityTrait Trait => _trait;

        private int _timesPlayed;
        
        private TickTimer _cooldownTimer = TickTimer.None;
        private NpcActivityTrait _trait;
        private readonly List<ActorInteractionDestination> _allDestinations = new();
        private readonly List<ActorInteractionDestination> _possibleDestinations = new();

        protected override bool CanEnterState()
        {
            // For example, with TickRate 60 and an object id of 125, this NPC only checks on ticks
            // where Tick % 60 == 5.
            if (Runner.Tick % Runner.TickRate != Customer.Object.Id.Raw % Runner.TickRate)
            {
                // Spread out the checks so each NPC only checks once every TickRate ticks of the runner.
                return false;
            }
            
            if (Customer.TryGetTrait(_traitCategory, out _trait))
            {
                if (_timesPlayed >= _trait.MaxTimesPerVisit)
                {
                    return false;
                }
                
                // StateTime is the time the machine has spent in its current state, which must
                // exceed the trait's MinWaitAtTableDuration.
                if (Machine.StateTime <= _trait.MinWaitAtTableDuration)
                {
                    return false;
                }
                
                if (!_cooldownTimer.ExpiredOrNotRunning(Runner))
                {
                    return false;
                }
            
                // A trait Probability of 0.3 passes roughly 30% of these rolls.
                if (UnityEngine.Random.Range(0f, 1f) > _trait.Probability)
                {
                    return false;
                }
                
                return GameManager.NpcTraitCoordinator.CanClaim(Actor, _traitCategory);
            }

            return false;
        }

        protected override void OnEnterState()
        {
            _timesPlayed++;
            // The trait is looked up again here, falling back to _fallbackTrait when the customer
            // has none for this category.
            if (!Customer.TryGetTrait(_traitCategory, out _trait))
            {
                _trait = _fallbackTrait;
            }
            
            GameManager.NpcTraitCoordinator.Claim(Actor, _traitCategory);
        }

        protected override void OnExitState()
        {
            GameManager.NpcTraitCoordinator.Release(Actor, _traitCategory);
            // The cooldown uses the trait chosen on entry, and CanEnterState rejects this activity
            // until MinDelayBetweenSameActivity seconds have passed.
            _cooldownTimer = TickTimer.CreateFromSeconds(Runner, _trait.MinDelayBetweenSameActivity);
        }

        protected override void OnEnterStateRender()
        {
            // Entry reuses the status handler, so visuals start from the current status.
            OnRenderStatusIdChanged();
        }

        public override void OnRenderStatusIdChanged()
        {
        }
    }
}
