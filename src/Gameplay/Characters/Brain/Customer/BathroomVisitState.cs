/*
 * Runs a customer's bathroom trip as a tick-driven sequence: walk to the bathroom queue point,
 * claim the first free urinal or toilet, stay for the activity time, then claim the first free
 * sink to wash hands before the state ends. OnFixedUpdate advances the steps by reading and
 * writing Status, which lives in the parent behaviour's networked RenderStatusId. TryMoveToToilet
 * and TryWashHands each pick a spot and switch Status themselves when they succeed.
 * CurrentDestinationId is published when a fixture comes into use, and OnRenderStatusIdChanged
 * reads it to start fixture interactables and the modesty mask on rendering peers.
 */
using System.Collections.Generic;
using System.Linq;
using Fusion;
using Bralezo.Scripts.CharacterController.Locomotion;
using Bralezo.Scripts.Gameplay.Characters.Brain.Common;
using Bralezo.Scripts.Gameplay.Characters.Traits;
using Bralezo.Scripts.Gameplay.RegisteredObjects;
using Bralezo.Scripts.Gameplay.RestaurantDomain;
using Bralezo.Scripts.Utils.Extensions;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters.Brain.Customer
{
    [System.Serializable]
    public class BathroomVisitState : NpcActivityState
    {
        /// <summary>
        /// A single queue point: OnEnterState fetches one destination from this group with Get
        /// rather than a list.
        /// </summary>
        [SerializeField] private RegisteredObjectGroup _bathroomQueueGroup;
        [SerializeField] private RegisteredObjectGroup _urinalGroup;
        [SerializeField] private RegisteredObjectGroup _toiletGroup;
        [SerializeField] private RegisteredObjectGroup _sinkGroup;
        /// <summary>
        /// Example: with a trait duration of 60 seconds and the default 0.5, a small visit lasts 30
        /// seconds, while a full visit keeps all 60.
        /// </summary>
        [SerializeField, Range(0f, 1f), Tooltip("When taking a small bathroom visit, how much should activity duration be reduced?")] 
        private float _smallVisitModifier = 0.5f;
        /// <summary>
        /// Seconds the customer waits at the queue point for a free urinal or toilet before the
        /// whole state is dropped.
        /// </summary>
        [SerializeField] private float _maxToiletWaitTime = 120f;
        /// <summary>
        /// Seconds allowed to find a free sink; the timer starts when toilet use ends, so time
        /// spent walking to a sink that then gets taken also counts against it.
        /// </summary>
        [SerializeField] private float _maxWashHandsWaitTime = 15f;

        private readonly ActorMoveCommand _moveCommand = new ActorMoveCommand();
        private readonly List<NpcInteractable> _interactables = new List<NpcInteractable>();
        /// <summary>
        /// Scratch list refilled by each GetAll call for urinals, toilets or sinks; its contents
        /// are only meaningful right after the call that filled it.
        /// </summary>
        private readonly List<ActorInteractionDestination> _possibleDestinations = new List<ActorInteractionDestination>();

        private bool _allowUrinal;
        private bool _isUrinal;
        private float _activityDuration;
        private TickTimer _activityTimer = TickTimer.None;
        private ActorInteractionDestination _bathroomQueue;
        private ActorInteractionDestination _currentDestination;
        private ActorInteractionDestination _selectedToilet;
        /// <summary>
        /// Destination whose interactables are currently rendered, kept so RefreshInteractables can
        /// tell whether the published destination changed.
        /// </summary>
        private ActorInteractionDestination _renderDestination;

        /// <summary>
        /// Stored in the parent's shared networked ushort, so writing it is what triggers
        /// OnRenderStatusIdChanged on rendering peers.
        /// </summary>
        private BathroomVisitStatus Status
        {
            get { return (BathroomVisitStatus)ParentState.RenderStatusId; }
            set { ParentState.RenderStatusId = (ushort)value; }
        }

        /// <summary>
        /// Set to the fixture's id when a toilet, urinal or sink comes into use, and reset to None
        /// when the customer walks back to the queue or waits.
        /// </summary>
        private NetworkBehaviourId CurrentDestinationId
        {
            get { return ParentState.RenderBehaviourId; }
            set { ParentState.RenderBehaviourId = value; }
        }

        protected override void OnEnterState()
        {
            base.OnEnterState();

            _bathroomQueue = GameManager.RegisteredObjects.Get<ActorInteractionDestination>(_bathroomQueueGroup);
            _currentDestination = null;
            _isUrinal = false;
            _selectedToilet = null;
            // Roughly half of visits are small; a small visit shortens the duration and allows a
            // urinal for men only.
            bool isSmall = UnityEngine.Random.value > 0.5f;
            _allowUrinal = Customer.Sex == NpcSex.Man && isSmall;
            _activityDuration = Trait.GetActivityDuration() * (isSmall ? _smallVisitModifier : 1f);
            Status = BathroomVisitStatus.GoingToBathroom;
        }

        protected override void OnFixedUpdate()
        {
            switch (Status)
            {
                case BathroomVisitStatus.GoingToBathroom:
                    // The move is issued once and the status moves on, so the command is not
                    // re-sent every tick.
                    _currentDestination = _bathroomQueue;
                    Actor.Move(_moveCommand.Reset().To(_currentDestination.WalkToPoint));
                    Status = BathroomVisitStatus.MovingToBathroom;
                    CurrentDestinationId = NetworkBehaviourId.None;
                    break;
                case BathroomVisitStatus.MovingToBathroom:
                    // A fixture search is tried only after reaching the queue point; on success
                    // TryMoveToToilet has already set MovingToToilet, otherwise waiting starts
                    // with a fresh timer.
                    if (_moveCommand.HasFinished && !TryMoveToToilet())
                    {
                        _activityTimer = TickTimer.CreateFromSeconds(Runner, _maxToiletWaitTime);
                        Status = BathroomVisitStatus.WaitingForToilet;
                        CurrentDestinationId = NetworkBehaviourId.None;
                    }
                    break;
                case BathroomVisitStatus.WaitingForToilet:
                    // Polls for a free fixture every tick, and the state is dropped only if none
                    // frees up before the wait timer expires.
                    if (!TryMoveToToilet() && _activityTimer.Expired(Runner))
                    {
                        Machine.ForceDeactivateState(StateId);
                    }
                    break;
                case BathroomVisitStatus.MovingToToilet:
                    // TryMoveToToilet runs only when the chosen fixture was taken by another
                    // actor; it may switch to another free one, and with none free the customer
                    // restarts from walking to the queue point.
                    if (_selectedToilet.IsOccupiedByAnotherActorThan(Actor) && !TryMoveToToilet())
                    {
                        Status = BathroomVisitStatus.GoingToBathroom;
                        CurrentDestinationId = NetworkBehaviourId.None;
                        break;
                    }
                    if (_moveCommand.HasFinished)
                    {
                        if (_isUrinal)
                        {
                            Status = BathroomVisitStatus.UsingUrinal;
                            CurrentDestinationId = _selectedToilet.Id;
                        }
                        else
                        {
                            Status = BathroomVisitStatus.UsingToilet;
                            CurrentDestinationId = _selectedToilet.Id;
                        }
                        // Snapping puts the actor exactly on the fixture's pose, since the walk
                        // only reaches its WalkToPoint.
                        if (_selectedToilet.HasSnapActorPoint)
                        {
                            Actor.SetPosition(_selectedToilet.SnapActorPoint.position);
                            Actor.SetRotation(_selectedToilet.SnapActorPoint.rotation);
                        }
                        _activityTimer = TickTimer.CreateFromSeconds(Runner, _activityDuration);
                    }
                    break;
                case BathroomVisitStatus.UsingUrinal:
                case BathroomVisitStatus.UsingToilet:
                    if (_activityTimer.Expired(Runner))
                    {
                        // The timer is restarted before TryWashHands so that the WaitingForSink
                        // wait is bounded by it.
                        _activityTimer = TickTimer.CreateFromSeconds(Runner, _maxWashHandsWaitTime);
                        if (!TryWashHands())
                        {
                            Status = BathroomVisitStatus.WaitingForSink;
                            CurrentDestinationId = NetworkBehaviourId.None;
                            // A snapped actor is put back on the fixture's walk point so the walk
                            // to the queue point starts from there instead of from the snap pose.
                            if (_selectedToilet.HasSnapActorPoint)
                            {
                                Actor.SetPosition(_selectedToilet.WalkToPoint.position);
                            }
                            Actor.Move(_moveCommand.Reset().To(_bathroomQueue.WalkToPoint, false));
                        }
                    }
                    break;
                case BathroomVisitStatus.MovingToSink:
                    // Same fallback as for toilets: another sink is searched only if the chosen
                    // one was taken, and with none free the customer returns to the queue point to
                    // wait.
                    if (_currentDestination.IsOccupiedByAnotherActorThan(Actor) && !TryWashHands())
                    {
                        Status = BathroomVisitStatus.WaitingForSink;
                        CurrentDestinationId = NetworkBehaviourId.None;
                        Actor.Move(_moveCommand.Reset().To(_bathroomQueue.WalkToPoint, false));
                        break;
                    }
                    if (_moveCommand.HasFinished)
                    {
                        Status = BathroomVisitStatus.WashingHands;
                        CurrentDestinationId = _currentDestination.Id;
                        // Hand washing lasts a fixed 4 seconds, regardless of the trait or visit
                        // size.
                        _activityTimer = TickTimer.CreateFromSeconds(Runner, 4f);
                    }
                    break;
                case BathroomVisitStatus.WaitingForSink:
                    if (!TryWashHands() && _activityTimer.Expired(Runner))
                    {
                        Machine.ForceDeactivateState(StateId);
                    }
                    break;
                case BathroomVisitStatus.WashingHands:
                    if (_activityTimer.Expired(Runner))
                    {
                        Machine.ForceDeactivateState(StateId);
                    }
                    break;
            }
        }

        /// <summary>
        /// Picks the first unoccupied fixture in registry order, trying urinals first when allowed
        /// and falling back to toilets. On success it sets MovingToToilet and issues the move; on
        /// failure _selectedToilet stays null and it returns false. Example: a man on a small visit
        /// with every urinal busy and the second toilet free walks to that toilet with _isUrinal
        /// false.
        /// </summary>
        private bool TryMoveToToilet()
        {
            _selectedToilet = null;
            _isUrinal = false;
            if (_allowUrinal)
            {
                GameManager.RegisteredObjects.GetAll(_urinalGroup, _possibleDestinations);
                _selectedToilet = _possibleDestinations.FirstOrDefault(destination => !destination.IsOccupiedByAnotherActorThan(Actor));
                _isUrinal = _selectedToilet != null;
            }
            if (!_isUrinal)
            {
                GameManager.RegisteredObjects.GetAll(_toiletGroup, _possibleDestinations);
                _selectedToilet = _possibleDestinations.FirstOrDefault(destination => !destination.IsOccupiedByAnotherActorThan(Actor));
            }
            if (_selectedToilet == null)
            {
                return false;
            }
            Status = BathroomVisitStatus.MovingToToilet;
            Actor.Move(_moveCommand.Reset().To(_selectedToilet.WalkToPoint));
            return true;
        }

        /// <summary>
        /// Picks the first unoccupied sink; on success it switches to MovingToSink and issues the
        /// move, on failure _currentDestination is left null.
        /// </summary>
        private bool TryWashHands()
        {
            GameManager.RegisteredObjects.GetAll(_sinkGroup, _possibleDestinations);
            _currentDestination = _possibleDestinations.FirstOrDefault(destination => !destination.IsOccupiedByAnotherActorThan(Actor));
            if (_currentDestination != null)
            {
                Status = BathroomVisitStatus.MovingToSink;
                Actor.Move(_moveCommand.Reset().To(_currentDestination.WalkToPoint));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs on rendering peers whenever the shared status changes; the modesty mask shows only
        /// while a toilet or urinal is in use.
        /// </summary>
        public override void OnRenderStatusIdChanged()
        {
            RefreshInteractables();
            switch (Status)
            {
                case BathroomVisitStatus.UsingUrinal:
                case BathroomVisitStatus.UsingToilet:
                    ModestyMask.Toggle(Actor, true);
                    break;
                default:
                    ModestyMask.Toggle(Actor, false);
                    break;
            }
        }

        /// <summary>
        /// Turns off the mask and stops every started interactable, so nothing from this visit
        /// keeps rendering after the state ends.
        /// </summary>
        protected override void OnExitStateRender()
        {
            ModestyMask.Toggle(Actor, false);
            foreach (NpcInteractable interactable in _interactables)
            {
                interactable.StopRender(Customer.Actor);
            }
            _interactables.Clear();
        }

        /// <summary>
        /// Stops the previous destination's interactables, then starts those under the newly
        /// published destination if it exists and differs. Example: going from UsingToilet to
        /// WaitingForSink sets the id to None, so the toilet's interactables stop and nothing new
        /// starts.
        /// </summary>
        private void RefreshInteractables()
        {
            Runner.TryFindBehaviour(CurrentDestinationId, out ActorInteractionDestination destination);
            
            foreach (NpcInteractable interactable in _interactables)
            {
                interactable.StopRender(Customer.Actor);
            }
            _interactables.Clear();
            
            if (destination != _renderDestination && destination != null)
            {
                destination.GetComponentsInChildren(_interactables);
                foreach (NpcInteractable interactable in _interactables)
                {
                    interactable.StartRender(Customer.Actor);
                }
            }

            _renderDestination = destination;
        }

        /// <summary>
        /// Values are cast to ushort and stored in the shared networked status, so their numeric
        /// order is what peers decode.
        /// </summary>
        private enum BathroomVisitStatus : ushort
        {
            GoingToBathroom,
            MovingToBathroom,
            WaitingForToilet,
            MovingToToilet,
            UsingUrinal,
            UsingToilet,
            MovingToSink,
            WaitingForSink,
            WashingHands
        }
    }
}
