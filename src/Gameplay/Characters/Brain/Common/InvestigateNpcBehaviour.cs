/*
 * Drives an NPC's reaction to a suspicious object, chosen by the Curious and Investigating
 * behaviour flags. Each fixed update compares the status the flags ask for with the status the
 * state last acted on. Curious halts movement. Investigating walks to the object's approach point
 * and then waits there a minimum time while looking around. None clears everything. While a walk
 * or wait is unfinished, switches are deferred and exit is refused unless a higher-priority state
 * asks. Police profiles store the inspected object in memory and clear the Investigating flag when
 * the wait ends.
 */
using Fusion;
using Bralezo.Scripts.CharacterController.Locomotion;
using Bralezo.Scripts.CharacterController.NPC;
using Bralezo.Scripts.Gameplay.Characters.Expressions;
using Bralezo.Scripts.Gameplay.Characters.Roles;
using Bralezo.Scripts.Gameplay.Characters.Brain.Suspicion;
using Bralezo.Scripts.Utils;
using Bralezo.Scripts.Utils.Extensions;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters.Brain.Common
{
    public class InvestigateNpcBehaviour : NpcBehaviourState
    {
        [SerializeField] private LookAroundAnimation _lookAroundAnimation;
        [SerializeField, Tooltip("Minimum time an npc spends when they reached the point to investigate.")] private float _minInvestigateDestinationDuration = 3f;
        [SerializeField] private CharacterExpression _investigateExpression;
        [SerializeField] private SuspiciousObjectMemory _memory;
        private readonly ActorMoveCommand _moveCommand = new();

        private enum Status : ushort
        {
            None,
            Curious,
            Investigating
        }

        /// <summary>
        /// The status already acted on. It is reset to None on entry, so the first tick after entry
        /// starts whatever the flags ask for.
        /// </summary>
        private Status _activeStatus = Status.Curious;
        /// <summary>
        /// Runs only while the NPC waits at the investigation point. TickTimer.None means it is not
        /// waiting, which CheckWaitTimer and InvestigationInProgress rely on.
        /// </summary>
        private TickTimer _waitTimer = TickTimer.None;

        private ValueTracker<ISuspiciousObject> _activeObject;
        private ISuspiciousObject _investigationTarget;
        private Vector3 _investigationPoint;
        private float _investigationApproachDistance;

        protected override void OnInitialize()
        {
            // Wraps a delegate to the actor's current suspicious object; OnFixedUpdate reads the
            // target through it each tick.
            _activeObject = new ValueTracker<ISuspiciousObject>(() => Actor.Suspicion.SuspiciousObject);
        }

        protected override bool CanEnterState()
        {
            return GetActorStatus() != Status.None;
        }

        protected override void OnEnterState()
        {
            _investigationTarget = null;
            _activeStatus = Status.None;
            _waitTimer = TickTimer.None;
        }

        /// <summary>
        /// A higher-priority state may always take over. Otherwise leaving is blocked while the
        /// Investigating flag is set or a walk or wait is unfinished. After that it is allowed only
        /// once the Curious flag is also clear.
        /// </summary>
        protected override bool CanExitState(NpcBehaviourState nextState)
        {
            if (nextState.Priority > Priority)
            {
                return true;
            }

            if (Actor.HasFlag(NpcBehaviourFlags.Investigating) || InvestigationInProgress())
            {
                return false;
            }

            return !Actor.HasFlag(NpcBehaviourFlags.Curious);
        }

        protected override void OnExitState()
        {
            Actor.LookAround.StopLookingAround();
        }

        protected override void OnFixedUpdate()
        {
            var status = GetActorStatus();
            _activeObject.Get(out var currentTarget);
            // An invalid target, or one no longer suspicious to this actor, counts as status None
            // whatever the flags say.
            if (!currentTarget.IsValidAndSuspiciousFor(Actor, out _))
            {
                status = Status.None;
            }

            // An ongoing investigation advances before the status comparison, so arrival, waiting
            // and retargeting progress even on a tick where the status is about to change.
            if (_activeStatus == Status.Investigating)
            {
                ContinueInvestigation(currentTarget);
            }

            // Only one transition is handled per tick, and the early return skips the idle check
            // below.
            if (status != _activeStatus)
            {
                switch (status)
                {
                    case Status.Curious:
                        TryStartCuriousState();
                        break;

                    case Status.Investigating:
                        StartInvestigation(currentTarget);
                        break;

                    default:
                        TryStopActiveState();
                        break;
                }

                return;
            }

            // With both statuses None, this keeps the target cleared and the Investigating flag
            // off on every tick.
            if (_activeStatus == Status.None)
            {
                TryStopActiveState();
            }
        }

        /// <summary>
        /// The switch to Curious waits until any investigation walk or wait has ended. Until then
        /// _activeStatus stays Investigating and the switch is retried next tick.
        /// </summary>
        private void TryStartCuriousState()
        {
            if (InvestigationInProgress())
            {
                return;
            }

            Actor.StopMovement();
            _activeStatus = Status.Curious;
        }

        private void StartInvestigation(ISuspiciousObject target)
        {
            _investigationTarget = target;
            MoveToTarget(target);
            _activeStatus = Status.Investigating;
        }

        /// <summary>
        /// Stops the walk once inside the approach distance and keeps re-aiming it at the same
        /// target until it finishes, then runs the wait. A different target is taken up only after
        /// the movement and the wait are over.
        /// </summary>
        private void ContinueInvestigation(ISuspiciousObject currentTarget)
        {
            // The approach point and distance come from the last MoveToTarget, letting the NPC
            // halt short of the exact point.
            if (_moveCommand.IsExecuting && Actor.IsInRange(_investigationPoint, _investigationApproachDistance))
            {
                Actor.StopMovement();
            }

            var movementFinished = _moveCommand.HasFinished;
            if (ReferenceEquals(currentTarget, _investigationTarget))
            {
                // Arrived, but the object is outside its approach distance, for example because it
                // moved: walk again.
                if (movementFinished && !currentTarget.WithinApproachDistance(Actor))
                {
                    MoveToTarget(currentTarget);
                    return;
                }

                // Still walking: MoveToTarget recomputes the approach point and reissues the move
                // each tick, so the path follows the object's latest position.
                if (!movementFinished)
                {
                    MoveToTarget(currentTarget);
                    return;
                }

                // CheckWaitTimer returns false only on the tick the minimum wait expires. Only
                // police profiles end the investigation here; for other profiles the timer starts
                // again on the next tick and the look-around repeats while the flag stays set.
                if (!CheckWaitTimer() && Actor.Suspicion.SuspicionProfileGroup == SuspicionProfileGroup.Police)
                {
                    AddToMemory(_investigationTarget);
                    Actor.SetFlag(NpcBehaviourFlags.Investigating, false);
                }

                return;
            }

            // The object changed. Once movement and the wait are over, a valid new target restarts
            // the investigation; otherwise the Investigating flag is cleared.
            if (movementFinished && !CheckWaitTimer())
            {
                if (currentTarget.IsValidAndSuspiciousFor(Actor, out _))
                {
                    StartInvestigation(currentTarget);
                    return;
                }

                Actor.SetFlag(NpcBehaviourFlags.Investigating, false);
            }
        }

        /// <summary>
        /// Objects that are not valid network objects, and SuspiciousActor instances, are not
        /// stored.
        /// </summary>
        private void AddToMemory(ISuspiciousObject target)
        {
            if (!target.IsValidNetworkObject())
            {
                return;
            }

            if (target is not SuspiciousActor)
            {
                _memory.Add(target);
            }
        }

        /// <summary>
        /// The first call starts the minimum wait and the look-around and returns true. Later calls
        /// return true until the timer expires, then reset it, stop looking around and return false
        /// once. With the default 3 seconds, false comes after 3 seconds of ticks at the point.
        /// </summary>
        private bool CheckWaitTimer()
        {
            if (!_waitTimer.IsRunning)
            {
                _waitTimer = TickTimer.CreateFromSeconds(Runner, _minInvestigateDestinationDuration);
                Actor.LookAround.StartLookingAround(_lookAroundAnimation);
            }
            
            if (_waitTimer.Expired(Runner))
            {
                _waitTimer = TickTimer.None;
                Actor.LookAround.StopLookingAround();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Does nothing while a walk or wait is unfinished, so this path does not abandon an
        /// investigation halfway. Otherwise it resets to None and clears the Investigating flag.
        /// </summary>
        private void TryStopActiveState()
        {
            if (InvestigationInProgress())
            {
                return;
            }

            _activeStatus = Status.None;
            _investigationTarget = null;
            Actor.SetFlag(NpcBehaviourFlags.Investigating, false);
        }

        /// <summary>
        /// True only while the status is Investigating and either the move command is executing or
        /// the wait timer is running.
        /// </summary>
        private bool InvestigationInProgress()
        {
            return _activeStatus == Status.Investigating
                && (_moveCommand.IsExecuting || _waitTimer.IsRunning);
        }

        private void MoveToTarget(ISuspiciousObject target)
        {
            // Clearing the wait timer means each new arrival waits the full minimum time again.
            _waitTimer = TickTimer.None;
            target.GetApproachPoint(Actor, out _investigationPoint, out _investigationApproachDistance);
            Actor.Move(_moveCommand.Reset().To(_investigationPoint));
        }

        private Status GetActorStatus()
        {
            if (Actor.HasFlag(NpcBehaviourFlags.Investigating))
            {
                return Status.Investigating;
            }

            if (Actor.HasFlag(NpcBehaviourFlags.Curious))
            {
                return Status.Curious;
            }

            return Status.None;
        }

        protected override void OnEnterStateRender()
        {
            Actor.Expression.ActivateExpression(_investigateExpression);
        }

        protected override void OnExitStateRender()
        {
            Actor.Expression.ClearExpression(_investigateExpression);
        }
    }
}
