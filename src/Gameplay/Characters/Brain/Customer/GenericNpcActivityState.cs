/*
 * Base for customer activities that pick a random free destination from a registered group, walk
 * there, stay for the trait's activity duration and then end. Only the state-authority instance
 * keeps the cached destination list, and it re-reads that list whenever the registry adds or
 * removes objects in the group. OnFixedUpdate steps through Unknown, MovingToDestination and
 * ExecutingActivity using the shared networked status, and picks again if the chosen destination
 * is taken on the way. DestinationId is published on entry, and rendering peers start the
 * destination's interactables only while the activity is executing.
 */
using System.Collections.Generic;
using Fusion;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.CharacterController.Locomotion;
using Bralezo.Scripts.Gameplay.Characters.Brain.Common;
using Bralezo.Scripts.Gameplay.RegisteredObjects;
using Bralezo.Scripts.Gameplay.RestaurantDomain;
using Bralezo.Scripts.Utils.Extensions;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters.Brain.Customer
{
    [System.Serializable]
    public abstract class GenericNpcActivityState : NpcActivityState
    {
        [SerializeField] private RegisteredObjectGroup _destinationsGroup;
        [SerializeField] private AnimationSet _activityAnimationSet;
        
        private readonly ActorMoveCommand _moveCommand = new ActorMoveCommand();
        private readonly List<NpcInteractable> _interactables = new List<NpcInteractable>();
        /// <summary>
        /// Cache of every destination in the group, filled only on the state-authority instance.
        /// </summary>
        private readonly List<ActorInteractionDestination> _allDestinations = new List<ActorInteractionDestination>();
        /// <summary>
        /// Scratch list of the unoccupied candidates from the most recent selection.
        /// </summary>
        private readonly List<ActorInteractionDestination> _possibleDestinations = new List<ActorInteractionDestination>();

        /// <summary>
        /// Started when the actor arrives and runs for the trait's activity duration.
        /// </summary>
        private TickTimer _activeTimer;
        
        protected NpcActivityStatus Status
        {
            get { return (NpcActivityStatus)ParentState.RenderStatusId; }
            set { ParentState.RenderStatusId = (ushort)value; }
        }

        /// <summary>
        /// Published to peers so that RefreshInteractables can resolve the destination object.
        /// </summary>
        private NetworkBehaviourId DestinationId
        {
            get { return ParentState.RenderBehaviourId; }
            set { ParentState.RenderBehaviourId = value; }
        }

        private ActorInteractionDestination SelectedDestination { get; set; }

        protected override void OnInitialize()
        {
            // The registry subscription happens only with state authority, matching the same check
            // in OnDeinitialize so each added handler is removed again.
            if (!Customer.HasStateAuthority)
            {
                return;
            }
            RefreshAllDestinations(_destinationsGroup);
            GameManager.RegisteredObjects.OnObjectAdded += RefreshAllDestinations;
            GameManager.RegisteredObjects.OnObjectRemoved += RefreshAllDestinations;
        }

        protected override void OnDeinitialize(bool hasState)
        {
            if (!Customer.HasStateAuthority)
            {
                return;
            }
            GameManager.RegisteredObjects.OnObjectAdded -= RefreshAllDestinations;
            GameManager.RegisteredObjects.OnObjectRemoved -= RefreshAllDestinations;
        }

        /// <summary>
        /// Matches the registry event signature; events for other groups are ignored, and any
        /// change in this group re-reads the whole group.
        /// </summary>
        private void RefreshAllDestinations(RegisteredObjectGroup group, Object target = null)
        {
            if (group != _destinationsGroup)
            {
                return;
            }
            GameManager.RegisteredObjects.GetAll(_destinationsGroup, _allDestinations);
        }

        protected override bool CanEnterState()
        {
            // Entry additionally requires at least one unoccupied destination in the cached list.
            return base.CanEnterState() && SelectAvailableDestination();
        }

        protected override void OnEnterState()
        {
            base.OnEnterState();
            Status = NpcActivityStatus.Unknown;
            // Picks again on entry, which may choose a different free destination than the random
            // pick made in CanEnterState.
            SelectAvailableDestination();
            DestinationId = SelectedDestination?.Id ?? NetworkBehaviourId.None;
        }

        /// <summary>
        /// Collects destinations not held by another actor and chooses one at random; returns false
        /// when nothing was chosen, leaving SelectedDestination null.
        /// </summary>
        protected bool SelectAvailableDestination()
        {
            _possibleDestinations.Clear();
            foreach (ActorInteractionDestination destination in _allDestinations)
            {
                if (destination.IsOccupiedByAnotherActorThan(Actor))
                {
                    continue;
                }
                _possibleDestinations.Add(destination);
            }
            SelectedDestination = _possibleDestinations.GetRandomItem();
            return SelectedDestination != null;
        }

        protected override void OnFixedUpdate()
        {
            switch (Status)
            {
                case NpcActivityStatus.Unknown:
                {
                    // Unknown issues the walk and moves on, so the command is sent once per
                    // selected destination.
                    Actor.Move(_moveCommand.Reset().To(SelectedDestination.WalkToPoint));
                    Status = NpcActivityStatus.MovingToDestination;
                    break;
                }
                case NpcActivityStatus.MovingToDestination:
                {
                    // If another actor took the destination mid-walk, a new pick restarts from
                    // Unknown so the next tick walks there; with no free destination the activity
                    // ends.
                    if (SelectedDestination.IsOccupiedByAnotherActorThan(Actor))
                    {
                        if (SelectAvailableDestination())
                        {
                            DestinationId = SelectedDestination.Id;
                            Status = NpcActivityStatus.Unknown;
                        }
                        else
                        {
                            Machine.ForceDeactivateState(StateId);
                        }
                    }
                    else if (_moveCommand.HasFinished)
                    {
                        Status = NpcActivityStatus.ExecutingActivity;
                        // The duration is read from the trait at arrival time.
                        _activeTimer = TickTimer.CreateFromSeconds(Runner, Trait.GetActivityDuration());
                    }
                    break;
                }
                case NpcActivityStatus.ExecutingActivity:
                {
                    if (_activeTimer.Expired(Runner))
                    {
                        Machine.ForceDeactivateState(StateId);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Interactables of the published destination render only during ExecutingActivity and are
        /// stopped in every other status.
        /// </summary>
        public override void OnRenderStatusIdChanged()
        {
            RefreshInteractables();
            if (Status == NpcActivityStatus.ExecutingActivity)
            {
                foreach (NpcInteractable interactable in _interactables)
                {
                    interactable.StartRender(Customer.Actor);
                }
            }
            else
            {
                foreach (NpcInteractable interactable in _interactables)
                {
                    interactable.StopRender(Customer.Actor);
                }
            }
        }

        protected override void OnExitStateRender()
        {
            foreach (NpcInteractable interactable in _interactables)
            {
                interactable.StopRender(Customer.Actor);
            }
            _interactables.Clear();
        }

        /// <summary>
        /// Rebuilds the list from the destination's children each time; if the id cannot be
        /// resolved, the list stays empty.
        /// </summary>
        private void RefreshInteractables()
        {
            _interactables.Clear();
            if (Runner.TryFindBehaviour(DestinationId, out ActorInteractionDestination destination))
            {
                destination.GetComponentsInChildren(_interactables);
            }
        }

        /// <summary>
        /// Numeric values go into the shared networked status; Unknown is 0, which OnEnterState
        /// sets to start the walk.
        /// </summary>
        protected enum NpcActivityStatus : ushort
        {
            Unknown,
            MovingToDestination,
            ExecutingActivity
        }
    }
}
