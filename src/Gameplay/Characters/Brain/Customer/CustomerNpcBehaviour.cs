/*
 * Defines the customer's hungry branch as a child state machine of seating, eating, payment and
 * activity substates, and resumes the last active substate when the branch is entered again. All
 * substates share RenderStatusId and RenderBehaviourId, and each status change is forwarded to
 * whichever substate is active.
 */
using System.Collections.Generic;
using Fusion;
using Fusion.Addons.FSM;
using Bralezo.Scripts.Gameplay.Characters.Items;
using Bralezo.Scripts.Gameplay.Characters.Brain.Common;
using Bralezo.Scripts.Gameplay.Characters.Roles;
using Bralezo.Scripts.Gameplay.RestaurantDomain;
using Bralezo.Scripts.Utils.Attributes;
using UnityEngine;
using UnityEngine.Serialization;

namespace Bralezo.Scripts.Gameplay.Characters.Brain.Customer
{
    public partial class CustomerNpcBehaviour : NpcBehaviourState
    {
        public StateMachine<NpcBehaviourState<CustomerNpcBehaviour>> HungryState => _hungryState;

        [SerializeField]
        private WaitingForFoodState _waitingForFood;
        [Space, SerializeField]
        private EatingState _eatingState;
        /// <summary>
        /// FormerlySerializedAs lets values saved under the old field name load into this renamed
        /// field.
        /// </summary>
        [FormerlySerializedAs("_leaveState"), Space, SerializeField]
        private PayAndLeaveState _payAndLeaveState;
        [FormerlySerializedAs("_playGameState"), Space, SerializeField]
        private PlayArcadeGameState _playArcadeGameState;
        [Space, SerializeField]
        private GoSmokeState _smokingActivityState;
        [Space, SerializeField]
        private BathroomVisitState _bathroomVisitState;
        [Space, SerializeField]
        private UseJukeboxState _useJukeboxState;

        /// <summary>
        /// Status of the active substate, shared by all of them (each casts it to its own status
        /// enum); a change is rendered through OnRenderStatusIdChanged.
        /// </summary>
        [Networked, OnChangedRender(nameof(OnRenderStatusIdChanged))] public ushort RenderStatusId { get; set; }
        /// <summary>
        /// The destination the active substate uses, read when its status renders.
        /// </summary>
        [Networked] public NetworkBehaviourId RenderBehaviourId { get; set; }

        /// <summary>
        /// Assigned only in OnCollectChildStateMachines.
        /// </summary>
        private StateMachine<NpcBehaviourState<CustomerNpcBehaviour>> _hungryState;
        private MovingToSeatState _movingToSeat;
        private NpcBehaviourState<CustomerNpcBehaviour> _lastActiveState;

        protected override void OnCollectChildStateMachines(List<IStateMachine> stateMachines)
        {
            // MovingToSeatState is created in code rather than serialized, and it is the first
            // state passed to the machine.
            _movingToSeat = new MovingToSeatState();
            _hungryState = new NpcStateMachine<CustomerNpcBehaviour>("Customer State", this, _movingToSeat, _waitingForFood, _eatingState, _payAndLeaveState, _playArcadeGameState, _smokingActivityState, _bathroomVisitState, _useJukeboxState);
            stateMachines.Add(_hungryState);
        }

        /// <summary>
        /// The null check skips forwarding when no substate is active.
        /// </summary>
        private void OnRenderStatusIdChanged()
        {
            _hungryState.ActiveState?.OnRenderStatusIdChanged();
        }

        protected override bool CanEnterState()
        {
            // Only customers flagged as wanting food enter this branch.
            return isActiveAndEnabled && Actor.HasFlag(NpcBehaviourFlags.WantsFood);
        }

        protected override void OnEnterState()
        {
            // Works well enough to keep continuity of state even when changing branch
            if (_lastActiveState == null || !_hungryState.TryActivateState(_lastActiveState))
            {
                // Falls back to MovingToSeatState when nothing was saved or the saved substate
                // refuses to activate.
                _hungryState.TryActivateState<MovingToSeatState>(true);
            }
        }

        protected override void OnExitState()
        {
            // Remembered so that OnEnterState can return to the same substate later.
            _lastActiveState = _hungryState.ActiveState;
        }
    }
}
