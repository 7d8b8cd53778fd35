/*
 * Moves an actor to a position, a facing, or both, running one ActorMoveCommand at a time through
 * the Preparing, Moving and Rotating phases on the state authority. A NavMeshAgent only plans
 * paths: it is fed the KCC's position each tick, and its desired velocity becomes KCC input, so
 * the KCC does the actual moving. Execute starts a command, FixedUpdateNetwork advances it each
 * tick, and every ending goes through FinishActiveCommand, which clears state and reports a reason
 * to the command's callbacks. Registered preparers run in Order before movement, and an optional
 * evaluator on the command can end it early.
 */
namespace Bralezo.Scripts.CharacterController.Locomotion {
    using System;
    using System.Collections.Generic;
    using NPC;
    using Fusion;
    using Fusion.Addons.KCC;
    using UnityEngine;
    using UnityEngine.AI;

    [DefaultExecutionOrder(-5)]
    public class ActorLocomotion : ActorNetworkComponent<ActorController> {
        [Header("Movement")]
        [SerializeField]
        private float _stoppingDistance = 0.25f;

        [Header("Rotation")]
        [Tooltip("Maximum body rotation in degrees per second.")]
        [SerializeField]
        private float _rotationSpeed = 360.0f;

        /// <summary>
        /// Degrees within which a facing counts as reached.
        /// </summary>
        [SerializeField] private float _rotationTolerance = 2.0f;

        [Header("Following")]
        [Tooltip(
            "A following target must move at least this far before a new NavMesh destination is requested.")]
        [SerializeField]
        private float _followRepathDistance = 0.2f;

        [Tooltip(
            "Minimum number of seconds between path recalculations while following a Transform.")]
        [SerializeField]
        private float _followRepathInterval = 0.1f;

        [Header("References")]
        [SerializeField] private KCC _kcc;
        [SerializeField] private NavMeshAgent _agent;

        /// <summary>
        /// Networked so other peers can read the phase and running flag; the fields below are local
        /// working state.
        /// </summary>
        [Networked] public ActorMovePhase Phase { get; private set; }
        [Networked] public NetworkBool IsRunning { get; private set; }

        public bool IsMoving => Phase == ActorMovePhase.Moving;
        public bool IsTurning => Phase == ActorMovePhase.Rotating;
        public bool IsBusy => Phase != ActorMovePhase.Idle;

        public ActorMoveCommand ActiveCommand => _activeCommand;
        
        /// <summary>
        /// Null means no command is in progress, and FixedUpdateNetwork then only holds the KCC
        /// still.
        /// </summary>
        private ActorMoveCommand _activeCommand;

        /// <summary>
        /// Kept sorted by Order ascending so preparation runs in that sequence.
        /// </summary>
        private readonly List<IActorMovePreparer> _preparers
            = new List<IActorMovePreparer>();

        private Vector3 _targetPosition;
        private Quaternion _targetRotation;

        /// <summary>
        /// True once the position part is done, or from the start when the command has no position
        /// target; it decides whether movement or rotation comes next.
        /// </summary>
        private bool _positionSatisfied;

        /// <summary>
        /// Last destination sent to the agent; follow mode measures target drift from it.
        /// </summary>
        private Vector3 _lastRequestedDestination;
        private TickTimer _followRepathTimer;

        /// <summary>
        /// Incremented by each successful Execute; code captures it before calling evaluators,
        /// preparers or callbacks and compares it afterwards, because those calls can run Execute
        /// or Cancel and replace or end the command mid-tick.
        /// </summary>
        private uint _executionVersion;

        /// <summary>
        /// Position in _preparers where preparation resumes on the next tick.
        /// </summary>
        private int _preparerIndex;
        private IActorMovePreparer _activePreparer;
        /// <summary>
        /// True while _activePreparer has begun but not completed, so ShouldPrepare and
        /// BeginPreparation are not called again for it.
        /// </summary>
        private bool _preparerRunning;

        protected override void OnAwake() {
            // The agent must not move or turn the transform; the KCC owns the transform and the
            // agent only plans paths.
            _agent.updatePosition = false;
            _agent.updateRotation = false;
            _agent.updateUpAxis = false;

            _agent.stoppingDistance = _stoppingDistance;
        }

        public override void Spawned() {
            Phase = ActorMovePhase.Idle;
            IsRunning = false;

            // Spreads avoidance priorities so neighbouring actors differ; an id of 45 gives 45 %
            // 21 = 3, so priority 43, and ids up to int.MaxValue land in 40 to 60.
            _agent.avoidancePriority = 40 + (int)Object.Id.Raw % 21;

            FindLocalPreparers();

            // After a teleport the agent would be far from the KCC, so it is warped back onto the
            // NavMesh.
            Actor.HasTeleported += OnActorTeleported;
            SyncNavMeshAgentPosition();
        }

        public override void Despawned(NetworkRunner runner, bool hasState) {
            Actor.HasTeleported -= OnActorTeleported;
        }

        private void OnActorTeleported(ActorController actor) {
            SyncNavMeshAgentPosition();
        }

        private void SyncNavMeshAgentPosition() {
            // Looks for NavMesh within 1 unit of the KCC's target position and, if found, warps
            // the agent there; otherwise only a warning is logged and the agent stays where it
            // was.
            if (NavMesh.SamplePosition(
                    _kcc.Data.TargetPosition,
                    out NavMeshHit hit,
                    1.0f,
                    _agent.areaMask)) {
                if (!_agent.Warp(hit.position)) {
                    Debug.LogWarning(
                        "Failed to warp NavMeshAgent for " + name);
                }
            }
            else {
                Debug.LogWarning($"Could not find NavMesh near {name} at {transform.position}");
            }
        }

        /// <summary>
        /// GetComponentsInChildren includes this object itself as well as its children.
        /// </summary>
        private void FindLocalPreparers() {
            var behaviours = GetComponentsInChildren<IActorMovePreparer>();

            foreach (var preparer in behaviours) {
                RegisterPreparer(preparer);
            }
        }

        /// <summary>
        /// Null and duplicate preparers are ignored; the list is re-sorted after each add, and
        /// List.Sort gives no fixed order among equal Order values.
        /// </summary>
        public void RegisterPreparer(IActorMovePreparer preparer) {
            if (preparer == null) {
                return;
            }

            if (_preparers.Contains(preparer)) {
                return;
            }

            _preparers.Add(preparer);

            _preparers.Sort((a, b) => a.Order.CompareTo(b.Order));
        }

        public void UnregisterPreparer(IActorMovePreparer preparer) {
            _preparers.Remove(preparer);
        }

        /// <summary>
        /// Returns false without state authority, for a null command, one already executing, or one
        /// with neither a position nor a rotation target.
        /// </summary>
        public bool Execute(ActorMoveCommand command) {
            if (!Object.HasStateAuthority) {
                return false;
            }

            if (command == null) {
                return false;
            }

            if (command.IsExecuting) {
                return false;
            }

            if (!command.HasTargetPosition && !command.HasTargetRotation) {
                return false;
            }

            // A different command still in progress is finished first with Replaced, so its
            // callbacks run before the new command takes over.
            if (_activeCommand != null &&
                !ReferenceEquals(_activeCommand, command)) {
                FinishActiveCommand(
                    ActorMoveFinishReason.Replaced);
            }

            if (!command.BeginExecution()) {
                return false;
            }

            // Wraps before the increment so the counter never overflows; after wrapping it
            // restarts at 1.
            if (_executionVersion == uint.MaxValue) {
                _executionVersion = 0;
            }

            _executionVersion++;

            _activeCommand = command;

            _preparerIndex = 0;
            _activePreparer = null;
            _preparerRunning = false;

            // Rotation-only commands start with the position satisfied, so locomotion goes
            // straight to rotating.
            _positionSatisfied = !command.HasTargetPosition;

            if (!ResolveInitialTargets()) {
                FinishActiveCommand(
                    ActorMoveFinishReason.InvalidTarget);

                return false;
            }

            // No movement begins here; the first tick runs preparation and then starts movement or
            // rotation.
            Phase = ActorMovePhase.Preparing;

            IsRunning = false;

            return true;
        }

        /// <summary>
        /// Without state authority or an active command this does nothing; otherwise the command
        /// ends with Cancelled.
        /// </summary>
        public void Cancel() {
            if (!Object.HasStateAuthority) {
                return;
            }

            if (_activeCommand == null) {
                return;
            }

            FinishActiveCommand(
                ActorMoveFinishReason.Cancelled);
        }

        /// <summary>
        /// Each tick on the state authority: sync the agent, refresh follow targets, let the
        /// evaluator decide, then advance the current phase.
        /// </summary>
        public override void FixedUpdateNetwork() {
            if (!Object.HasStateAuthority) {
                return;
            }

            // Keeps the agent's simulated position on the KCC so its path and desired velocity
            // start from where the actor really is.
            _agent.nextPosition = _kcc.Data.TargetPosition;

            if (_activeCommand == null) {
                _kcc.SetInputDirection(
                    Vector3.zero,
                    true);

                return;
            }

            // Captured before any outside code runs, so later checks can see whether the command
            // was replaced or ended meanwhile.
            var executionVersion = _executionVersion;

            // A followed transform that has gone missing ends the command as InvalidTarget.
            if (!RefreshLiveTargets()) {
                FinishActiveCommand(
                    ActorMoveFinishReason.InvalidTarget);

                return;
            }

            var evaluation = EvaluateActiveCommand();

            // The evaluator may have called Execute or Cancel, in which case this tick's work
            // belongs to a command that is no longer active.
            if (!IsCurrentExecution(executionVersion)) {
                return;
            }

            switch (evaluation) {
                case ActorMoveEvaluation.Cancel:
                    FinishActiveCommand(
                        ActorMoveFinishReason.Cancelled);

                    return;

                case ActorMoveEvaluation.Complete:
                    FinishActiveCommand(
                        ActorMoveFinishReason.Completed);

                    return;

                // Acted on only once: after _positionSatisfied is set, later PositionReached
                // results fall through to the phase update like Continue.
                case ActorMoveEvaluation.PositionReached:
                    if (!_positionSatisfied) {
                        PositionReached();
                        return;
                    }

                    break;
            }

            if (!IsCurrentExecution(executionVersion)) {
                return;
            }

            switch (Phase) {
                case ActorMovePhase.Preparing:
                    UpdatePreparation(executionVersion);
                    break;

                case ActorMovePhase.Moving:
                    UpdateMovement();
                    break;

                case ActorMovePhase.Rotating:
                    UpdateRotation();
                    break;
            }
        }

        /// <summary>
        /// Takes the current position and rotation from the target transforms, or the stored values
        /// when no transform is set; fails when following was requested without a transform to
        /// follow.
        /// </summary>
        private bool ResolveInitialTargets() {
            var command = _activeCommand;

            if (command.HasTargetPosition) {
                var positionTarget =
                    command.TargetPositionTransform;

                if (positionTarget != null) {
                    _targetPosition = positionTarget.position;
                }
                else if (command.TargetPositionTransform == null) {
                    _targetPosition =
                        command.TargetPosition;
                }
            }

            if (command.HasTargetRotation) {
                var rotationTarget =
                    command.TargetRotationTransform;

                if (rotationTarget != null) {
                    _targetRotation = rotationTarget.rotation;
                }
                else if (command.TargetRotationTransform == null) {
                    _targetRotation = command.TargetRotation;
                }
            }

            if (command.HasTargetPosition &&
                command.TargetPositionTransform == null &&
                command.FollowPosition) {
                return false;
            }

            if (command.HasTargetRotation &&
                command.TargetRotationTransform == null &&
                command.FollowRotation) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only follow targets are re-read each tick; a transform given without follow was sampled
        /// once in Execute. Unity's null test also catches destroyed transforms.
        /// </summary>
        private bool RefreshLiveTargets() {
            var command = _activeCommand;

            if (command.HasTargetPosition && command.FollowPosition) {
                var followPositionTarget =
                    command.TargetPositionTransform;

                if (followPositionTarget == null) {
                    return false;
                }

                _targetPosition = followPositionTarget.position;
            }

            if (command.HasTargetRotation && command.FollowRotation) {
                var followRotationTarget =
                    command.TargetRotationTransform;

                if (followRotationTarget == null) {
                    return false;
                }

                _targetRotation = followRotationTarget.rotation;
            }

            return true;
        }

        /// <summary>
        /// Without an evaluator the command always continues and arrival is judged by the agent's
        /// remaining distance.
        /// </summary>
        private ActorMoveEvaluation EvaluateActiveCommand() {
            if (_activeCommand.Evaluator == null) {
                return ActorMoveEvaluation.Continue;
            }

            var context = CreateContext(_activeCommand);

            return _activeCommand.Evaluator(context);
        }

        /// <summary>
        /// Builds a fresh snapshot on every call, so each preparer and the evaluator see the
        /// current phase and positions.
        /// </summary>
        private ActorMoveContext CreateContext(ActorMoveCommand command) {
            if (command == null) {
                throw new InvalidOperationException(
                    "Cannot create ActorMoveContext without an active command.");
            }

            return new ActorMoveContext(
                this,
                command,
                Phase,
                _kcc.Data.TargetPosition,
                command.HasTargetPosition,
                _targetPosition,
                command.HasTargetRotation,
                _targetRotation);
        }

        /// <summary>
        /// Walks preparers from _preparerIndex: each is asked ShouldPrepare once, skipped if it
        /// declines, otherwise begun and updated in the same tick. Running resumes that preparer
        /// next tick, Completed moves to the next in the same tick, and Cancel ends the command. If
        /// a second preparer reports Running on two ticks and Completed on the third, movement
        /// starts in that third tick.
        /// </summary>
        private void UpdatePreparation(uint executionVersion) {
            var command = _activeCommand;

            while (_preparerIndex < _preparers.Count) {
                var preparer = _preparers[_preparerIndex];
                var context = CreateContext(command);

                if (!_preparerRunning) {
                    var shouldPrepare = preparer.ShouldPrepare(context);

                    // ShouldPrepare, BeginPreparation and UpdatePreparation are outside code that
                    // may end or replace the command, so the version is checked after each.
                    if (!IsCurrentExecution(executionVersion)) {
                        return;
                    }

                    if (!shouldPrepare) {
                        _preparerIndex++;
                        continue;
                    }

                    _activePreparer = preparer;
                    _preparerRunning = true;

                    preparer.BeginPreparation(context);

                    if (!IsCurrentExecution(executionVersion)) {
                        return;
                    }
                }

                var result = preparer.UpdatePreparation(
                    CreateContext(command));

                if (!IsCurrentExecution(executionVersion)) {
                    return;
                }

                switch (result) {
                    case ActorMovePreparationResult.Running:
                        return;

                    case ActorMovePreparationResult.Cancel:
                        FinishActiveCommand(
                            ActorMoveFinishReason.Cancelled);

                        return;

                    case ActorMovePreparationResult.Completed:
                        _preparerRunning = false;
                        _activePreparer = null;
                        _preparerIndex++;
                        break;
                }
            }

            // Reached only when every preparer has completed or declined, including when there are
            // none.
            BeginNormalLocomotion();
        }

        /// <summary>
        /// Moves first if the position is still needed, otherwise rotates, and completes at once if
        /// neither is needed.
        /// </summary>
        private void BeginNormalLocomotion() {
            if (!_positionSatisfied &&
                _activeCommand.HasTargetPosition) {
                BeginMovement();
                return;
            }

            if (_activeCommand.HasTargetRotation) {
                BeginRotation();
                return;
            }

            FinishActiveCommand(
                ActorMoveFinishReason.Completed);
        }

        private void BeginMovement() {
            Phase = ActorMovePhase.Moving;
            IsRunning = _activeCommand.IsRunning;

            // The running flag is also mirrored onto an NPC actor for its own use.
            if (Actor is NpcActor npcActor)
                npcActor.IsRunning = IsRunning;

            // The command's stopping distance is applied to the agent before the path request.
            _agent.stoppingDistance = GetStoppingDistance();

            // A destination the agent cannot accept ends the command as PathFailed.
            if (!RequestPath(_targetPosition)) {
                FinishActiveCommand(
                    ActorMoveFinishReason.PathFailed);
            }
        }

        /// <summary>
        /// Turns the agent's path into KCC input, deciding on the way whether the move has arrived
        /// or failed.
        /// </summary>
        private void UpdateMovement() {
            if (_activeCommand.FollowPosition) {
                UpdateFollowDestination();
            }

            // While the first path is still being computed the actor stands still rather than
            // failing.
            if (_agent.pathPending && !_agent.hasPath) {
                _kcc.SetInputDirection(
                    Vector3.zero,
                    true);

                return;
            }

            if (!_agent.pathPending &&
                _agent.pathStatus ==
                NavMeshPathStatus.PathInvalid) {
                FinishActiveCommand(
                    ActorMoveFinishReason.PathFailed);

                return;
            }

            // The built-in arrival check runs only without an evaluator; with one, arrival comes
            // from its PositionReached or Complete results.
            if (_activeCommand.Evaluator == null &&
                !_agent.pathPending &&
                _agent.remainingDistance <=
                GetStoppingDistance()) {
                // A partial path ends at the closest reachable point rather than the target, so
                // arriving there counts as a failure.
                if (_agent.pathStatus ==
                    NavMeshPathStatus.PathPartial) {
                    FinishActiveCommand(
                        ActorMoveFinishReason.PathFailed);

                    return;
                }

                PositionReached();

                return;
            }

            if (!_agent.hasPath) {
                _kcc.SetInputDirection(
                    Vector3.zero,
                    true);

                // With an evaluator, losing the path leaves the actor standing and waiting for the
                // evaluator to decide instead of failing.
                if (_activeCommand.Evaluator != null) {
                    return;
                }

                FinishActiveCommand(
                    ActorMoveFinishReason.PathFailed);

                return;
            }

            var desiredVelocity = _agent.desiredVelocity;
            desiredVelocity.y = 0.0f;

            // Horizontal speeds up to about 0.03 (squared 0.001) are treated as standing still.
            if (desiredVelocity.sqrMagnitude <= 0.001f) {
                _kcc.SetInputDirection(
                    Vector3.zero,
                    true);
            }
            else {
                // Input magnitude is the fraction of agent speed asked for: a desired speed of
                // 1.75 with agent speed 3.5 gives input 0.5.
                var speedPercent = Mathf.Clamp01(
                    desiredVelocity.magnitude /
                    _agent.speed);

                _kcc.SetInputDirection(
                    desiredVelocity.normalized *
                    speedPercent,
                    true);

                // The body turns toward the direction of travel while moving.
                RotateTowardsDirection(desiredVelocity);
            }
        }

        /// <summary>
        /// Requests a new path only when the followed target has drifted far enough horizontally
        /// and the repath interval has run out.
        /// </summary>
        private void UpdateFollowDestination() {
            var targetDelta = _targetPosition - _lastRequestedDestination;

            targetDelta.y = 0.0f;

            var repathDistanceSqr = _followRepathDistance * _followRepathDistance;

            if (targetDelta.sqrMagnitude < repathDistanceSqr) {
                return;
            }

            if (_followRepathInterval > 0.0f &&
                !_followRepathTimer.ExpiredOrNotRunning(Runner)) {
                return;
            }

            RequestPath(_targetPosition);
        }

        /// <summary>
        /// Every path request, including the first in BeginMovement, records the destination and
        /// restarts the repath timer.
        /// </summary>
        private bool RequestPath(Vector3 position) {
            _lastRequestedDestination = position;

            if (_followRepathInterval > 0.0f) {
                _followRepathTimer = TickTimer.CreateFromSeconds(
                    Runner,
                    _followRepathInterval);
            }
            else {
                _followRepathTimer = TickTimer.None;
            }

            return _agent.SetDestination(position);
        }

        private float GetStoppingDistance() {
            // The command's StopWithin value wins; otherwise the inspector default applies.
            return _activeCommand.StoppingDistance ??
                   _stoppingDistance;
        }

        /// <summary>
        /// Clears the path and stops input, then turns toward the rotation target if there is one,
        /// else completes.
        /// </summary>
        private void PositionReached() {
            _positionSatisfied = true;

            _agent.ResetPath();

            _kcc.SetInputDirection(
                Vector3.zero,
                true);

            IsRunning = false;

            if (_activeCommand.HasTargetRotation) {
                BeginRotation();
            }
            else {
                FinishActiveCommand(
                    ActorMoveFinishReason.Completed);
            }
        }

        private void BeginRotation() {
            Phase = ActorMovePhase.Rotating;
            IsRunning = false;

            _agent.ResetPath();

            _kcc.SetInputDirection(
                Vector3.zero,
                true);
        }

        /// <summary>
        /// Input is held at zero every tick so the actor turns in place.
        /// </summary>
        private void UpdateRotation() {
            _kcc.SetInputDirection(
                Vector3.zero,
                true);

            if (RotateTowardsRotation(
                    _targetRotation)) {
                FinishActiveCommand(
                    ActorMoveFinishReason.Completed);
            }
        }

        /// <summary>
        /// Reports done at once for a direction with no horizontal length, since no facing can be
        /// derived from it.
        /// </summary>
        private bool RotateTowardsDirection(
            Vector3 direction) {
            direction.y = 0.0f;

            if (direction.sqrMagnitude <= 0.0001f) {
                return true;
            }

            var targetRotation =
                Quaternion.LookRotation(
                    direction.normalized,
                    Vector3.up);

            return RotateTowardsRotation(
                targetRotation);
        }

        /// <summary>
        /// Turns only about the vertical axis by flattening the target's forward; a target facing
        /// straight up or down counts as already reached. Returns true once within
        /// _rotationTolerance degrees.
        /// </summary>
        private bool RotateTowardsRotation(
            Quaternion targetRotation) {
            var targetForward =
                targetRotation * Vector3.forward;

            targetForward.y = 0.0f;

            if (targetForward.sqrMagnitude <= 0.0001f) {
                return true;
            }

            targetRotation = Quaternion.LookRotation(
                targetForward.normalized,
                Vector3.up);

            var currentRotation =
                _kcc.Data.TransformRotation;

            // Inside the tolerance the look rotation snaps exactly onto the target.
            if (Quaternion.Angle(
                    currentRotation,
                    targetRotation) <= _rotationTolerance) {
                _kcc.SetLookRotation(
                    (Vector2)targetRotation.eulerAngles);

                return true;
            }

            // Turns at most _rotationSpeed * DeltaTime degrees per tick: at 360 degrees per second
            // and 60 ticks per second that is 6 degrees, so a 90 degree turn takes 15 ticks.
            var nextRotation =
                Quaternion.RotateTowards(
                    currentRotation,
                    targetRotation,
                    _rotationSpeed *
                    Runner.DeltaTime);

            _kcc.SetLookRotation(
                (Vector2)nextRotation.eulerAngles);

            // This step can report done while up to _rotationTolerance degrees are still
            // unapplied.
            return Quaternion.Angle(
                       nextRotation,
                       targetRotation) <= _rotationTolerance;
        }

        /// <summary>
        /// Single exit for every command: it clears all execution state first, then ends the
        /// command, cancels a preparer caught mid-run, and only then calls the finished callbacks,
        /// so a callback can start a new command without it being wiped.
        /// </summary>
        private void FinishActiveCommand(
            ActorMoveFinishReason reason) {
            var command = _activeCommand;

            if (command == null) {
                return;
            }

            // The context is taken before state is cleared so CancelPreparation sees the phase and
            // targets as they were.
            var context = CreateContext(command);

            var activePreparer = _activePreparer;
            var wasPreparing = _preparerRunning;

            _activeCommand = null;
            _activePreparer = null;
            _preparerRunning = false;
            _preparerIndex = 0;

            _positionSatisfied = false;

            Phase = ActorMovePhase.Idle;
            IsRunning = false;

            _agent.ResetPath();

            _kcc.SetInputDirection(
                Vector3.zero,
                true);

            command.EndExecution();

            // A preparer that had begun but not completed is told to undo its work.
            if (wasPreparing &&
                activePreparer != null) {
                activePreparer.CancelPreparation(
                    context);
            }

            var result = new ActorMoveResult(
                command,
                reason);

            command.InvokeFinished(result);
        }

        /// <summary>
        /// True only while the command started under this version is still the active one.
        /// </summary>
        private bool IsCurrentExecution(uint version) {
            return _activeCommand != null &&
                   _executionVersion == version;
        }

        /// <summary>
        /// Draws the agent's planned path in cyan, the agent's simulated position in magenta and
        /// the transform's position in green.
        /// </summary>
        private void OnDrawGizmos() {
            if (_agent == null || !_agent.hasPath) {
                return;
            }

            var corners = _agent.path.corners;

            Gizmos.color = Color.cyan;

            for (var i = 0; i < corners.Length - 1; i++) {
                Gizmos.DrawSphere(
                    corners[i],
                    0.1f);

                Gizmos.DrawLine(
                    corners[i],
                    corners[i + 1]);
            }

            if (corners.Length > 0) {
                Gizmos.DrawSphere(
                    corners[corners.Length - 1],
                    0.1f);
            }

            Gizmos.color = Color.magenta;
            Gizmos.DrawSphere(
                _agent.nextPosition,
                0.15f);

            Gizmos.color = Color.green;
            Gizmos.DrawSphere(
                transform.position,
                0.15f);
        }
    }
}
