/*
 * Makes a seated customer eat the plate on their table level by level, then wait for their party
 * before moving on to payment. OnEnterState locks the plate and derives how many ticks each level
 * takes from the trait's eat duration. OnFixedUpdate removes levels at that pace and records the
 * payment once the plate is empty. OnExitState returns the plate to normal item handling. The
 * Eating or FinishedEating status sits in the parent's shared networked field and drives the
 * eating animation on rendering peers.
 */
using System.Linq;
using Fusion;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.CharacterController.NPC;
using Bralezo.Scripts.Gameplay.Characters.Brain.Common;
using Bralezo.Scripts.Gameplay.Characters.Items;
using Bralezo.Scripts.Gameplay.Characters.Roles;
using Bralezo.Scripts.Gameplay.Health;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters.Brain.Customer
{
    [System.Serializable]
    public class EatingState : NpcBehaviourState<CustomerNpcBehaviour>
    {
        [SerializeField, Tooltip("To be used in case the npc doesn't have a customer trait.")] 
        private CustomerTrait _fallbackTrait;
        [SerializeField]
        private AnimationSet _animationSet;
        [SerializeField]
        private LookAroundAnimation _lookAroundAnimation;

        private FoodPlate _foodPlate;
        private CustomerTrait _trait;
        private float _eatDuration;
        private int _ticksPerFoodLevel;
        
        private EatingStatus Status
        {
            get { return (EatingStatus)ParentState.RenderStatusId; }
            set { ParentState.RenderStatusId = (ushort)value; }
        }

        /// <summary>
        /// Entry requires a seat with a FoodPlate on its table drop area, and OnEnterState relies
        /// on both being present.
        /// </summary>
        protected override bool CanEnterState()
        {
            if (!Customer.IsSeated)
            {
                return false;
            }
            
            Customer.Seat.TableDropArea.TryGetItem(out FoodPlate foodPlate);
            return foodPlate != null;
        }

        protected override void OnEnterState()
        {
            Customer.TryGetTrait(out _trait);
            if (_trait == null)
            {
                _trait = _fallbackTrait;
            }
            Customer.Seat.TableDropArea.TryGetItem(out _foodPlate);
            // Locked while eating so the plate cannot be picked up; OnExitState restores both
            // settings.
            _foodPlate.Item.CanBePickedUp = false;
            _foodPlate.Item.IsKinematicWhenDropped = true;
            Customer.FoodPlate = _foodPlate;
            Status = EatingStatus.Eating;
            // Example: an eat duration of 30 s over 5 levels at tick rate 60 gives ceil(6 × 60) =
            // 360 ticks per level. OnFixedUpdate uses the result as a modulus, so it must be at
            // least 1.
            _ticksPerFoodLevel = Mathf.CeilToInt((_trait.EatDuration / _foodPlate.MaxLevels) * Runner.TickRate);
        }

        protected override void OnExitState()
        {
            if (_foodPlate != null)
            {
                // Only a plate that is partly eaten but not finished is reported to the item
                // manager on exit.
                if (_foodPlate.HasBeenEaten && !_foodPlate.IsFinished)
                {
                    GameManager.Items.ItemReplaced(_foodPlate.Item);
                }
                _foodPlate.Item.CanBePickedUp = true;
                _foodPlate.Item.IsKinematicWhenDropped = false;
                _foodPlate = null;
            }
            Actor.LookAround.StopLookingAround();
        }

        protected override void OnFixedUpdate()
        {
            // Leaving is checked before the finished test, so a customer who has finished is still
            // re-checked every tick until the party is done.
            if (ShouldLeave())
            {
                Machine.TryActivateState<PayAndLeaveState>();
                return;
            }
            if (Status == EatingStatus.FinishedEating)
            {
                return;
            }
            if (Machine.StateTicks % _ticksPerFoodLevel == 0)
            {
                Actor.SetFlag(NpcBehaviourFlags.StartedEating, true);
                _foodPlate.RemoveLevel();
            }
            if (_foodPlate.CurrentLevels == 0)
            {
                Actor.SetFlag(NpcBehaviourFlags.HasEaten, true);
                // The payment is read from Customer.FoodPlate before that reference is cleared.
                Customer.PayWhenLeaving = Customer.FoodPlate.MoneyItemToSpawn;
                Customer.FoodPlate = null;
                Status = EatingStatus.FinishedEating;
            }
        }

        /// <summary>
        /// Syncs the animation to the current status on entry, since no change callback may fire at
        /// that moment.
        /// </summary>
        protected override void OnEnterStateRender()
        {
            OnRenderStatusIdChanged();
        }

        public override void OnRenderStatusIdChanged()
        {
            if (Status == EatingStatus.Eating)
            {
                Debug.Log("Activating eating animation");
                _animationSet.Activate(Customer.Actor.Animator);
            }
            else
            {
                Debug.Log("Deactivating eating animation");
                _animationSet.Deactivate(Customer.Actor.Animator);
            }
        }

        protected override void OnExitStateRender()
        {
            Debug.Log("Deactivating eating animation - exit state");
            _animationSet.Deactivate(Customer.Actor.Animator);
        }

        private bool ShouldLeave()
        {
            if (Actor.HasFlag(NpcBehaviourFlags.HasEaten))
            {
                // Counts active members who are dead or have eaten. Example: in an original party
                // of 3 where both others are still eating, the count is 1, and 1 < 3, so this
                // customer looks around and stays.
                if (Actor.Party.ActiveMembers.Count(member => member.LifeStatus.LifeState != LifeState.Alive || member.HasFlag(NpcBehaviourFlags.HasEaten)) < Actor.Party.OriginalPartySize)
                {
                    Actor.LookAround.StartLookingAround(_lookAroundAnimation);
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Numeric values go into the shared networked status; Eating is 0.
        /// </summary>
        private enum EatingStatus : ushort
        {
            Eating,
            FinishedEating
        }
    }
}
