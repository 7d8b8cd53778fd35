/*
 * Keeps a seated customer looking around until food arrives, then moves on to eating. With no
 * plate present, it offers the customer an optional activity instead. It only reacts after
 * _minTimeBeforeTransition seconds in the state, and it can only be entered while the customer is
 * seated.
 */
using System;
using Bralezo.Scripts.CharacterController.NPC;
using Bralezo.Scripts.Gameplay.Characters.Brain.Common;
using Bralezo.Scripts.Gameplay.Characters.Items;
using Bralezo.Scripts.Gameplay.Inventory;
using Fusion.Addons.FSM;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters.Brain.Customer
{
    [Serializable]
    public class WaitingForFoodState: NpcBehaviourState<CustomerNpcBehaviour>
    {
        [SerializeField] private float _minTimeBeforeTransition = 0.1f;
        [SerializeField] private LookAroundAnimation _lookAroundAnimation;
        
        protected override bool CanEnterState()
        {
            return Customer.IsSeated;
        }

        protected override void OnEnterState()
        {
            Actor.LookAround.StartLookingAround(_lookAroundAnimation);
        }

        protected override void OnExitState()
        {
            Actor.LookAround.StopLookingAround();
        }

        protected override void OnFixedUpdate()
        {
            if (Machine.StateTime < _minTimeBeforeTransition)
            {
                return;
            }
            
            var seatPlateArea = Customer.Seat.TableDropArea;
            if (seatPlateArea.TryGetItem(out FoodPlate foodPlate))
            {
                // An eaten plate that isn't this customer's raises suspicion to at least 0.25 and
                // never lowers it. A level of 0.1 becomes 0.25, while 0.6 stays 0.6, and the check
                // repeats each tick while the plate stays there.
                if (foodPlate.HasBeenEaten && foodPlate != Customer.FoodPlate)
                {
                    // Eating someone else's food is suspicious
                    Actor.Suspicion.SetSuspicionLevel(Mathf.Max(Actor.Suspicion.CurrentSuspicionLevel, 0.25f));
                }
                else
                {
                    seatPlateArea.SnapToLocation(foodPlate.Item);
                    Machine.TryActivateState<EatingState>();
                }
            }
            else
            {
                // Activities are tried in the machine's state order, and the first that accepts
                // ends the search, so at most one starts per tick.
                foreach (var state in Machine.States)
                {
                    if (state is NpcActivityState npcActivityState && Machine.TryActivateState(npcActivityState))
                    {
                        return;
                    }
                }
            }
        }
    }
}
