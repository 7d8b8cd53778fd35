/*
 * Handles payment at the end of a meal. After eating, the customer pays once: the plate is
 * despawned and, for the party leader, payment items are spawned on the table. Then it clears
 * WantsFood, which CommonNpcBehaviour turns into leaving. In single-player mode the flag is
 * cleared only after a short delay.
 */
using System;
using Bralezo.Scripts.CharacterController.NPC;
using Bralezo.Scripts.Gameplay.Characters.Brain.Common;
using Bralezo.Scripts.Gameplay.Characters.Items;
using Fusion;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters.Brain.Customer
{
    [Serializable]
    public class PayAndLeaveState : NpcBehaviourState<CustomerNpcBehaviour>
    {
        [SerializeField] private float _singleplayerDelayBeforeLeaving = 1;
        [SerializeField] private NetworkPrefabRef _moneyPrefab;

        private TickTimer _leaveDelay = TickTimer.None;
        private bool _hasPaid;

        protected override void OnFixedUpdate()
        {
            // Nothing happens until 0.25 s after entering this state.
            if (Customer.HasFlag(NpcBehaviourFlags.WantsFood) && Machine.StateTime > 0.25f)
            {
                if (Customer.HasFlag(NpcBehaviourFlags.HasEaten))
                {
                    if (!_hasPaid)
                    {
                        _hasPaid = true;
                        // Outside single-player the timer is None, which counts as expired, so
                        // WantsFood is cleared on this same tick.
                        _leaveDelay = GameManager.Settings.SharedGameValues.SinglePlayerMode.Value
                            ? TickTimer.CreateFromSeconds(Runner, _singleplayerDelayBeforeLeaving)
                            : TickTimer.None;
                        
                        var dropArea = Customer.Seat.TableDropArea;
                        if (dropArea.TryGetItem(out FoodPlate foodPlate))
                        {
                            ParentState.Runner.Despawn(foodPlate.Object);
                        }

                        // Only the leader spawns payments, one for each active member with a
                        // PayWhenLeaving item, so the bill appears once per party.
                        if (Actor.Party.PartyLeader == Actor)
                        {
                            foreach (var member in Actor.Party.ActiveMembers)
                            {
                                if (member.CustomerData.PayWhenLeaving != null)
                                {
                                    ParentState.Runner.Spawn(member.CustomerData.PayWhenLeaving.ItemPrefab, dropArea.DropPosition);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Without HasEaten there is no delay, so WantsFood is cleared right away.
                    _leaveDelay = TickTimer.None;
                }
                
                if (_leaveDelay.ExpiredOrNotRunning(Runner))
                {
                    Customer.SetFlag(NpcBehaviourFlags.WantsFood, false);
                }
            }
        }
    }
}
