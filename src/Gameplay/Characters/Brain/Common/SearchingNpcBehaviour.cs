/*
 * Makes an NPC search by walking to random registered investigation areas and looking at each
 * area's look targets in random order, moving on when they run out. A networked status drives a
 * per-tick loop: select an area, move, turn the body if needed, then look for a set time. Status
 * and look point are networked so every peer aims the head through OnRenderStatusIdChanged. Only
 * state authority sets up the search on entry. A timer of twice the shared police investigation
 * time ends the search by clearing the search-related flags and forcing the state off.
 */
using System.Collections.Generic;
using Fusion;
using Bralezo.Scripts.CharacterController.Locomotion;
using Bralezo.Scripts.CharacterController.NPC;
using Bralezo.Scripts.Gameplay.RegisteredObjects;
using Bralezo.Scripts.Utils.Extensions;
using Bralezo.Scripts.Utils.ValueReferences;
using UnityEngine;
using UnityEngine.Serialization;

namespace Bralezo.Scripts.Gameplay.Characters.Brain.Common
{
    public class SearchingNpcBehaviour : NpcBehaviourState
    {
        private enum CustomerSuspiciousStatus : ushort
        {
            SelectAreaToInvestigate,
            MovingToArea,
            TurningToLook,
            Looking
        }

        private const int LookAtId = 10;
        /// <summary>
        /// Stored in the networked RenderStatusId so each change reaches every peer and fires the
        /// render callback.
        /// </summary>
        private CustomerSuspiciousStatus Status
        {
            get => (CustomerSuspiciousStatus)RenderStatusId;
            set => RenderStatusId = (ushort)value;
        }

        [FormerlySerializedAs("_investigationAreas")] [SerializeField] private RegisteredObjectGroup _investigationAreaGroup;
        [SerializeField] private float _lookAtTime = 2f;

        [Header("Look At")]
        [SerializeField] private LookAroundAnimation _lookAroundAnimation;

        [SerializeField] [Range(0f, 180f)] private float _maxHeadLookAngle = 60f;
        [SerializeField] [Min(0f)] private float _bodyTurnSpeed = 180f;
        [SerializeField] [Range(0f, 10f)] private float _bodyTurnCompletionAngle = 2f;

        [Networked] private Vector3 LookAtPoint { get; set; }
        [Networked, OnChangedRender(nameof(OnRenderStatusIdChanged))] private ushort RenderStatusId { get; set; }

        /// <summary>
        /// Unvisited areas of the current cycle. _alreadyInvestigated holds the visited ones, and
        /// _lookTargets the remaining look targets of the current area.
        /// </summary>
        private readonly List<LookTarget> _investigationAreas = new();
        private readonly List<LookTarget> _alreadyInvestigated = new();
        private readonly List<Transform> _lookTargets = new();

        private TickTimer _lookAtTimer = TickTimer.None;
        private TickTimer _stopSearchingTimer = TickTimer.None;

        private LookTarget _areaToInvestigate;
        private readonly ActorMoveCommand _moveCommand = new();
        private Transform _currentLookTarget;
        /// <summary>
        /// A standalone helper transform that is moved to LookAtPoint for the head look-at. It is
        /// created once in OnInitialize and destroyed in Despawned.
        /// </summary>
        private Transform _lookAtSource;

        protected override void OnInitialize()
        {
            if (_lookAtSource == null)
            {
                _lookAtSource = new GameObject("Look At Source: " + Actor.name).transform;
            }
        }

        public override void Despawned(NetworkRunner runner, bool hasState)
        {
            if (_lookAtSource != null)
            {
                Destroy(_lookAtSource.gameObject);
            }
        }

        protected override bool CanEnterState()
        {
            return Actor.HasFlag(NpcBehaviourFlags.Searching) && !Actor.HasFlag(NpcBehaviourFlags.Investigating);
        }

        /// <summary>
        /// Higher-priority states may always take over; otherwise the state holds until the
        /// Searching flag is cleared.
        /// </summary>
        protected override bool CanExitState(NpcBehaviourState nextState)
        {
            if (nextState.Priority > Priority)
            {
                return true;
            }

            return !Actor.HasFlag(NpcBehaviourFlags.Searching);
        }
        
        protected override void OnEnterState()
        {
            if (!Actor.HasStateAuthority)
            {
                return;
            }
            
            _currentLookTarget = null;
            _areaToInvestigate = null;
            // Started only when no timer is running, so leaving and re-entering does not extend
            // the search. It is cleared only when it expires.
            if (!_stopSearchingTimer.IsRunning)
            {
                _stopSearchingTimer = TickTimer.CreateFromSeconds(Runner, GameManager.Settings.SharedGameValues.PoliceInvestigationTime * 2);
            }

            Status = CustomerSuspiciousStatus.SelectAreaToInvestigate;
            _alreadyInvestigated.Clear();
            GameManager.RegisteredObjects.GetAll(_investigationAreaGroup, _investigationAreas, false);
            Actor.LookAround.StartLookingAround(_lookAroundAnimation);
        }

        protected override void OnFixedUpdate()
        {
            // On expiry the food, worry, hunting, searching and investigating flags are cleared
            // and the state is forced off.
            if (_stopSearchingTimer.Expired(Runner))
            {
                Actor.SetFlag(NpcBehaviourFlags.WantsFood, false);
                Actor.SetFlag(NpcBehaviourFlags.Worried, false);
                Actor.SetFlag(NpcBehaviourFlags.Hunting, false);
                Actor.SetFlag(NpcBehaviourFlags.Searching, false);
                Actor.SetFlag(NpcBehaviourFlags.Investigating, false);
                _stopSearchingTimer = TickTimer.None;
                Machine.ForceDeactivateState(StateId);
                return;
            }

            switch (Status)
            {
                case CustomerSuspiciousStatus.SelectAreaToInvestigate:
                    {
                        SelectPointToInvestigate();
                        break;
                    }

                // Arrival is detected by the actor no longer moving. A fresh area has no current
                // look target, so SelectNextLookTarget loads its targets.
                case CustomerSuspiciousStatus.MovingToArea when !Actor.IsMoving:
                    {
                        SelectNextLookTarget();
                        break;
                    }

                case CustomerSuspiciousStatus.TurningToLook:
                    {
                        TurnBodyTowardsLookAtPoint();
                        break;
                    }

                // Each look lasts _lookAtTime; when it expires the next target is picked.
                case CustomerSuspiciousStatus.Looking when _lookAtTimer.Expired(Runner):
                    {
                        SelectNextLookTarget();
                        break;
                    }
            }
        }

        private void SelectPointToInvestigate()
        {
            // Once every area has been visited, the visited ones are put back so the search cycles
            // again.
            if (_investigationAreas.Count == 0)
            {
                _investigationAreas.AddRange(_alreadyInvestigated);
            }

            _currentLookTarget = null;
            _areaToInvestigate = _investigationAreas.GetRandomItem();
            // If no area is picked, the status stays SelectAreaToInvestigate and selection is
            // retried next tick.
            if (_areaToInvestigate != null)
            {
                _investigationAreas.Remove(_areaToInvestigate);
                _alreadyInvestigated.Add(_areaToInvestigate);
                Status = CustomerSuspiciousStatus.MovingToArea;
                Actor.Move(_moveCommand.Reset().To(_areaToInvestigate.transform, false));
            }
        }

        private void SelectNextLookTarget()
        {
            // A null current target means the NPC has just reached the area, so the area's target
            // list is copied afresh.
            if (_currentLookTarget == null)
            {
                _lookTargets.Clear();
                _lookTargets.AddRange(_areaToInvestigate.Targets);
            }

            // No targets left: move on to another area.
            if (_lookTargets.Count == 0)
            {
                SelectPointToInvestigate();
                return;
            }

            _currentLookTarget = _lookTargets.GetRandomItem();
            _lookTargets.Remove(_currentLookTarget);
            if (_currentLookTarget != null)
            {
                // Targets further off than the head can turn need a body turn first. With the
                // default 60 degrees, a target 90 degrees to the side goes to TurningToLook, and
                // one 40 degrees off is looked at directly.
                if (GetBodyYawToLookAtPoint() > _maxHeadLookAngle)
                {
                    Status = CustomerSuspiciousStatus.TurningToLook;
                    return;
                }

                StartLookingAtPoint();
            }
        }

        private void TurnBodyTowardsLookAtPoint()
        {
            // A target straight above or below gives no horizontal direction, so looking starts
            // without turning.
            if (!TryGetLookAtYaw(out var lookAtYaw))
            {
                StartLookingAtPoint();
                return;
            }

            Actor.LookAtSource.ClearLookAt(0);

            var lookRotation = Actor.KCC.GetLookRotation();
            // Turns at most _bodyTurnSpeed degrees per second. At 180 degrees per second and 60
            // ticks per second that is 3 degrees a tick, so a 90 degree turn takes 30 ticks.
            var yaw = Mathf.MoveTowardsAngle(lookRotation.y, lookAtYaw, _bodyTurnSpeed * Runner.DeltaTime);
            Actor.KCC.SetLookRotation(lookRotation.x, yaw);

            // The turn ends once within _bodyTurnCompletionAngle, 2 degrees by default, of the
            // target yaw.
            if (Mathf.Abs(Mathf.DeltaAngle(yaw, lookAtYaw)) <= _bodyTurnCompletionAngle)
            {
                StartLookingAtPoint();
            }
        }

        private void StartLookingAtPoint()
        {
            Status = CustomerSuspiciousStatus.Looking;
            // The position goes into the networked LookAtPoint so every peer aims at the same
            // spot.
            LookAtPoint = _currentLookTarget.position;
            _lookAtTimer = TickTimer.CreateFromSeconds(Runner, _lookAtTime);
        }

        /// <summary>
        /// Returns the absolute shortest angle, 0 to 180 degrees, between the current look yaw and
        /// the target. It returns 0 when there is no horizontal direction, which never triggers a
        /// turn.
        /// </summary>
        private float GetBodyYawToLookAtPoint()
        {
            if (!TryGetLookAtYaw(out var lookAtYaw))
            {
                return 0;
            }

            var lookRotation = Actor.KCC.GetLookRotation(false, true);
            return Mathf.Abs(Mathf.DeltaAngle(lookRotation.y, lookAtYaw));
        }

        private bool TryGetLookAtYaw(out float yaw)
        {
            // Height is dropped, so the yaw depends only on the horizontal offset to the current
            // look target.
            var direction = _currentLookTarget.position - Actor.transform.position;
            direction.y = 0;

            if (direction.sqrMagnitude <= Mathf.Epsilon)
            {
                yaw = 0;
                return false;
            }

            // Atan2(x, z) gives 0 degrees along +Z and 90 along +X. For example, direction (1, 0,
            // 1) gives 45 degrees.
            yaw = Mathf.Atan2(direction.x, direction.z) * Mathf.Rad2Deg;
            return true;
        }

        protected override void OnExitState()
        {
            // Resetting the networked status makes each peer's render callback clear the head
            // look-at.
            Status = CustomerSuspiciousStatus.SelectAreaToInvestigate;
            Actor.LookAround.StopLookingAround();
        }

        /// <summary>
        /// Runs on each peer when the status changes. While Looking, the helper transform is moved
        /// to LookAtPoint and used as the look-at source under LookAtId; any other status clears
        /// it.
        /// </summary>
        private void OnRenderStatusIdChanged()
        {
            if (Status == CustomerSuspiciousStatus.Looking)
            {
                _lookAtSource.position = LookAtPoint;
                Actor.LookAtSource.SetLookAt(_lookAtSource, LookAtId);
            }
            else
            {
                Actor.LookAtSource.ClearLookAt(LookAtId);
            }
        }

        protected override void OnExitStateRender()
        {
            Actor.LookAtSource.ClearLookAt(LookAtId);
        }
    }
}
