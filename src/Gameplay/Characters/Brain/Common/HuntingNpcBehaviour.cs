/*
 * Drives an NPC that, while its Hunting flag is set, searches registered investigation areas,
 * glances at each area's look targets, and shoots a living player who is within attack range and
 * reachable by its field of view. Each fixed update first checks a time limit that can force the
 * NPC to leave, then re-validates or acquires a target, then advances the current HuntingStatus
 * step. The status, look-at point, execution timer and start tick are networked, so render
 * callbacks on every peer can show the weapon, the attack-range mesh's warm-up or cooldown
 * progress, and the head look-at during an attack. The area and look-target lists are plain fields
 * used only by the fixed-update logic.
 */
using System.Collections.Generic;
using Fusion;
using UnityEngine;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.CharacterController.Locomotion;
using Bralezo.Scripts.CharacterController.NPC;
using Bralezo.Scripts.Gameplay.Characters;
using Bralezo.Scripts.Gameplay.Characters.Brain.Suspicion.Visuals;
using Bralezo.Scripts.Gameplay.Health;
using Bralezo.Scripts.Gameplay.Inventory;
using Bralezo.Scripts.Gameplay.RegisteredObjects;
using Bralezo.Scripts.Utils.Extensions;
using Bralezo.Scripts.Utils.Network;

namespace Bralezo.Scripts.Gameplay.Characters.Brain.Common {
    public partial class HuntingNpcBehaviour : NpcBehaviourState {
        /// <summary>
        /// Steps of the hunt, stored as a ushort in RenderStatusId. None means no step has started,
        /// and OnEnterState only starts a fresh search from None, so a step set before entry is
        /// kept.
        /// </summary>
        private enum HuntingStatus : ushort {
            None = 0,
            SelectAreaToInvestigate = 1,
            MovingToArea = 2,
            TurningToLook = 3,
            LookingAround = 4,
            LookingAtTarget = 5,
            AttackingTarget = 6,
            CooldownAfterAttack = 7
        }

        /// <summary>
        /// The id under which this behaviour sets and clears its own look-at on Actor.LookAtSource.
        /// TurnBodyTowardsLookAtPoint clears id 0 instead.
        /// </summary>
        private const int LookAtId = 2000;

        /// <summary>
        /// Every registered object in these groups is gathered into _investigationAreas each time
        /// the state is entered.
        /// </summary>
        [SerializeField]
        private RegisteredObjectGroup[] _investigationAreaGroups = null;

        [Tooltip("How long to focus in one direction.")]
        [SerializeField]
        private float _lookAtTime = 2f;

        /// <summary>
        /// If the yaw between the body's facing and the next look target is larger than this, the
        /// body turns first (TurningToLook) before LookingAround.
        /// </summary>
        [SerializeField, Range(0f, 180f)]
        private float _maxHeadLookAngle = 60f;

        /// <summary>
        /// Degrees per second, applied per tick as _bodyTurnSpeed * Runner.DeltaTime; for example,
        /// 180 at a 60 Hz tick rate gives 3 degrees per tick.
        /// </summary>
        [SerializeField, Min(0f)]
        private float _bodyTurnSpeed = 180f;

        /// <summary>
        /// A body turn counts as finished once the remaining yaw difference is at or below this
        /// many degrees.
        /// </summary>
        [SerializeField, Range(0f, 10f)]
        private float _bodyTurnCompletionAngle = 2f;
        
        [Header("Weapon")]
        [SerializeField]
        private AnimationSet _weaponAnimationSet = null;
        
        [SerializeField]
        private GameObject _weaponPrefab = null;
        
        [SerializeField]
        private ParticleSystem _shootParticleSystem = null;
        
        [SerializeField]
        private Audio.BaseSoundEvent _shootSoundEffect = null;

        [Header("Looking Around")]
        [SerializeField]
        private LookAroundAnimation _lookAroundAnimation = null;

        [Header("Hunting")]
        [SerializeField]
        private float _attackRange = 5f;

        /// <summary>
        /// This is measured by TimeInState from state entry, so a target seen early in the hunt
        /// waits out the rest of this delay before the aim delay starts.
        /// </summary>
        [SerializeField, Tooltip("Warmup time before the attack range becomes active.")]
        private float _attackRangeActiveDelay = 3f;

        [SerializeField, Tooltip("Time before actual taking the shot when detecting a player inside the active attack range.")]
        private float _aimDelay = 0.3f;

        [SerializeField, Tooltip("Time before moving after killing a target if there is no other target in sight.")]
        private float _postKillCooldown = 3f;
        
        [SerializeField]
        private AttackRangeVisionMesh _attackRangeVisuals = null;
        
        [SerializeField, Tooltip("Any players holding this item are safe.")]
        private ItemData _donut = null;
        
        /// <summary>
        /// The world point the head looks at during an attack. It is networked so OnRender can
        /// place _lookAtSource on every peer.
        /// </summary>
        [Networked]
        private Vector3 LookAtPoint { get; set; }

        /// <summary>
        /// This timer serves as the aim countdown in LookingAtTarget and as the pause in
        /// CooldownAfterAttack.
        /// </summary>
        [Networked]
        private NetworkTimer ExecutionTimer { get; set; }

        /// <summary>
        /// Backing value for Status. Each change triggers OnRenderStatusIdChanged on render.
        /// </summary>
        [Networked, OnChangedRender(nameof(OnRenderStatusIdChanged))]
        private ushort RenderStatusId { get; set; }
        
        /// <summary>
        /// The tick at which the state was last entered; TimeInState is derived from it.
        /// </summary>
        [Networked]
        private int StateStartedTick { get; set; }

        private HuntingStatus Status {
            get => (HuntingStatus)RenderStatusId;
            set => RenderStatusId = (ushort)value;
        }

        /// <summary>
        /// Seconds elapsed since state entry; for example, 120 ticks at a DeltaTime of 1/60 gives 2
        /// s. It drives the attack warm-up, the time limit in TryStopHunting and the range-mesh
        /// progress.
        /// </summary>
        private float TimeInState => (Runner.Tick - StateStartedTick) * Runner.DeltaTime;

        /// <summary>
        /// Holds the areas not yet visited in the current cycle. _alreadyInvestigated holds visited
        /// areas and refills this list once it is empty, while _lookTargets holds the current
        /// area's targets that have not been looked at yet.
        /// </summary>
        private readonly List<LookTarget> _investigationAreas = new List<LookTarget>();
        private readonly List<LookTarget> _alreadyInvestigated = new List<LookTarget>();
        private readonly List<Transform> _lookTargets = new List<Transform>();
        
        private LookTarget _areaToInvestigate = null;
        private Transform _currentLookTarget = null;
        private Transform _lookAtSource = null;
        /// <summary>
        /// This timer is not networked and is only checked in ContinueHuntingState.
        /// </summary>
        private Fusion.TickTimer _lookAtTimer = Fusion.TickTimer.None;
        private PlayerActor _playerToKill = null;

        /// <summary>
        /// A single command instance that is reused; Reset() clears it before each move.
        /// </summary>
        private readonly ActorMoveCommand _moveCommand = new ActorMoveCommand();

        /// <summary>
        /// Creates a standalone helper transform that serves as the head look-at target. The guard
        /// keeps it to one per behaviour, and the range mesh stays hidden until OnEnterStateRender.
        /// </summary>
        protected override void OnInitialize() {
            if (!_lookAtSource) {
                _lookAtSource = new GameObject($"Hunting LookAt: {Actor.name}").transform;
            }
            _attackRangeVisuals.gameObject.SetActive(false);
        }

        /// <summary>
        /// The helper is a separate root GameObject, so it has to be destroyed explicitly here.
        /// </summary>
        public override void Despawned(NetworkRunner runner, bool hasState) {
            if (_lookAtSource) {
                Destroy(_lookAtSource.gameObject);
            }
        }

        /// <summary>
        /// Entry and exit both depend only on the Hunting flag, so the state lasts until something
        /// clears that flag, such as TryStopHunting replacing the flags.
        /// </summary>
        protected override bool CanEnterState() {
            return Actor.HasFlag(NpcBehaviourFlags.Hunting);
        }

        /// <summary>
        /// Sets the target and the AttackingTarget step before raising the flag. Because Status is
        /// then no longer None, OnEnterState keeps the attack step instead of starting a search.
        /// </summary>
        public void ShootImmediately(PlayerActor target) {
            _playerToKill = target;
            StartHuntingState(HuntingStatus.AttackingTarget);
            Actor.SetFlag(NpcBehaviourFlags.Hunting, true);
        }

        protected override bool CanExitState(NpcBehaviourState nextState) {
            return !Actor.HasFlag(NpcBehaviourFlags.Hunting);
        }

        /// <summary>
        /// Resets the start tick and per-entry lists, then reloads the investigation areas from the
        /// configured groups.
        /// </summary>
        protected override void OnEnterState() {
            StateStartedTick = Runner.Tick;
            _currentLookTarget = null;
            _areaToInvestigate = null;
            _alreadyInvestigated.Clear();
            _investigationAreas.Clear();
            foreach (RegisteredObjectGroup group in _investigationAreaGroups) {
                GameManager.RegisteredObjects.GetAll(group, _investigationAreas, true);
            }
            if (Status == HuntingStatus.None) {
                StartHuntingState(HuntingStatus.SelectAreaToInvestigate);
            }
        }

        /// <summary>
        /// The time limit is checked before anything else, and when it ends the hunt, the rest of
        /// the tick is skipped.
        /// </summary>
        protected override void OnFixedUpdate() {
            if (TryStopHunting()) {
                return;
            }

            ValidateCurrentHuntingState();
            ContinueHuntingState(Status);
        }

        /// <summary>
        /// Sets the status and performs that step's one-time entry actions. TurningToLook has no
        /// entry action; its work happens each tick in ContinueHuntingState.
        /// </summary>
        private void StartHuntingState(HuntingStatus status) {
            Status = status;
            switch (status) {
                case HuntingStatus.SelectAreaToInvestigate:
                    Actor.LookAround.StartLookingAround(_lookAroundAnimation);
                    break;
                case HuntingStatus.MovingToArea:
                    Actor.LookAround.StartLookingAround(_lookAroundAnimation);
                    Actor.Move(_moveCommand.Reset().To(_areaToInvestigate.transform, false));
                    break;
                case HuntingStatus.LookingAround:
                    // LookAtPoint is captured once for this glance, and the glance lasts
                    // _lookAtTime seconds.
                    LookAtPoint = _currentLookTarget.position;
                    _lookAtTimer = TickTimer.CreateFromSeconds(Runner, _lookAtTime);
                    break;
                case HuntingStatus.LookingAtTarget:
                    _currentLookTarget = _playerToKill.LookTarget.PrimaryLookTarget;
                    LookAtPoint = _currentLookTarget.position;
                    Actor.LookAround.StopLookingAround();
                    Actor.StopMovement();
                    // The first shot waits until the warm-up has passed plus the aim delay. With a
                    // 3 s warm-up and a 0.3 s aim delay, at TimeInState 1 the timer is 3 - 1 + 0.3
                    // = 2.3 s, and at TimeInState 5 it is 0.3 s.
                    if (!_playerToKill.Inventory.IsHoldingItemOfType(_donut)) {
                        bool hasTargetForMoreThanWarmupDelay = TimeInState > _attackRangeActiveDelay;
                        ExecutionTimer = hasTargetForMoreThanWarmupDelay ?
                            NetworkTimer.CreateFromSeconds(Runner, _aimDelay) :
                            NetworkTimer.CreateFromSeconds(Runner, _attackRangeActiveDelay - TimeInState + _aimDelay);
                    }
                    else {
                        // A player holding the donut item gets a 15 s watch timer. Even after it
                        // expires, ContinueHuntingState does not shoot while the item is held.
                        ExecutionTimer = NetworkTimer.CreateFromSeconds(Runner, 15f);
                    }
                    break;
                case HuntingStatus.AttackingTarget:
                    // Clearing the timer means the shot fires on the next ContinueHuntingState
                    // tick.
                    ExecutionTimer = NetworkTimer.None;
                    Actor.LookAround.StopLookingAround();
                    Actor.StopMovement();
                    break;
                case HuntingStatus.CooldownAfterAttack:
                    ExecutionTimer = NetworkTimer.CreateFromSeconds(Runner, _postKillCooldown);
                    break;
            }
        }

        /// <summary>
        /// Does the per-tick work of the current step, and some steps move to the next one from
        /// here.
        /// </summary>
        private void ContinueHuntingState(HuntingStatus status) {
            switch (status) {
                case HuntingStatus.SelectAreaToInvestigate:
                    SelectPointToInvestigate();
                    break;
                case HuntingStatus.MovingToArea:
                    // Arrival is detected only by movement having stopped; the first look target
                    // of the area is chosen at that point.
                    if (!Actor.IsMoving) {
                        SelectNextLookTarget();
                    }
                    break;
                case HuntingStatus.TurningToLook:
                    TurnBodyTowardsLookAtPoint();
                    break;
                case HuntingStatus.LookingAround:
                    if (_lookAtTimer.Expired(Runner)) {
                        SelectNextLookTarget();
                    }
                    break;
                case HuntingStatus.LookingAtTarget:
                    // Shoots once the timer is done and the player is not holding the donut.
                    // Otherwise it keeps tracking, and TurnBodyTowards aims at _currentLookTarget,
                    // which was set to this player's look target on entering the step.
                    if (ExecutionTimer.ExpiredOrNotRunning(Runner) && !_playerToKill.Inventory.IsHoldingItemOfType(_donut)) {
                        StartHuntingState(HuntingStatus.AttackingTarget);
                    } else {
                        LookAtPoint = _currentLookTarget.position;
                        TurnBodyTowards(_playerToKill);
                    }
                    break;
                case HuntingStatus.AttackingTarget:
                    // ShootWeaponAt always returns true and has already switched to
                    // CooldownAfterAttack, so the target is simply dropped here.
                    if (ShootWeaponAt(_playerToKill)) {
                        _playerToKill = null;
                    }
                    break;
                case HuntingStatus.CooldownAfterAttack:
                    if (ExecutionTimer.ExpiredOrNotRunning(Runner)) {
                        StartHuntingState(HuntingStatus.SelectAreaToInvestigate);
                    }
                    break;
            }
        }

        /// <summary>
        /// Drops a target that has died, left range or become unreachable. Outside an active
        /// cooldown, a missing target is replaced by the first valid player found, and if none is
        /// found the search resumes.
        /// </summary>
        private void ValidateCurrentHuntingState() {
            if (!IsValidTarget(_playerToKill)) {
                _playerToKill = null;
            }

            // While the post-kill cooldown runs, no new target is acquired, so the NPC pauses
            // before it can shoot again.
            if (Status == HuntingStatus.CooldownAfterAttack && !ExecutionTimer.ExpiredOrNotRunning(Runner)) {
                return;
            }

            if (!_playerToKill) {
                _playerToKill = GetPlayerInRange();
                if (_playerToKill) {
                    StartHuntingState(HuntingStatus.LookingAtTarget);
                } else {
                    TryContinueInvestigation();
                }
            }
        }

        private void TryContinueInvestigation() {
            if (Status == HuntingStatus.CooldownAfterAttack && !ExecutionTimer.ExpiredOrNotRunning(Runner)) {
                return;
            }

            // Search steps carry on unchanged. Any other step, such as LookingAtTarget after
            // losing the player or an expired cooldown, returns to the current area or picks a new
            // one.
            switch (Status) {
                case HuntingStatus.SelectAreaToInvestigate:
                case HuntingStatus.MovingToArea:
                case HuntingStatus.LookingAround:
                case HuntingStatus.TurningToLook:
                    return;
                default:
                    StartHuntingState(_areaToInvestigate ? HuntingStatus.MovingToArea : HuntingStatus.SelectAreaToInvestigate);
                    break;
            }
        }

        private bool TryStopHunting() {
            // The limit is twice the shared PoliceInvestigationTime in seconds since entry.
            // Replacing the flags with ForcedLeaving also clears Hunting, so CanExitState allows
            // the forced deactivation.
            if (TimeInState >= GameManager.Settings.SharedGameValues.PoliceInvestigationTime * 2f) {
                Actor.ReplaceFlags(NpcBehaviourFlags.ForcedLeaving);
                Actor.Suspicion.SetSuspicionLevel(0f);
                Machine.ForceDeactivateState(StateId);
                return true;
            }
            return false;
        }

        private bool ShootWeaponAt(PlayerActor player) {
            // Faces the player and plays the effects on all peers, then requests the player's
            // death and starts the cooldown. The kill does not depend on anything else.
            Actor.SetRotation(Quaternion.LookRotation(player.transform.position - Actor.transform.position));
            RPC_Shoot();
            player.LifeStatus.RequestLifeStateChange(Actor.Object, LifeState.Dead, 1f);
            StartHuntingState(HuntingStatus.CooldownAfterAttack);
            return true;
        }

        /// <summary>
        /// The shot's muzzle flash and sound, shown on every peer; the kill itself is the state
        /// authority's request in ShootWeaponAt.
        /// </summary>
        [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
        private void RPC_Shoot() {
            _shootParticleSystem.Play();
            _shootSoundEffect.Play();
        }

        /// <summary>
        /// Returns the first valid player in the order of GameManager.Players, not the nearest one.
        /// </summary>
        private PlayerActor GetPlayerInRange() {
            foreach (PlayerActor player in GameManager.Players.Players) {
                if (IsValidTarget(player)) {
                    return player;
                }
            }

            return null;
        }

        private bool IsValidTarget(PlayerActor player) {
            if (player.IsValidNetworkObject() && player.LifeStatus.LifeState == LifeState.Alive) {
                // The distance must be strictly below _attackRange, and the field of view must
                // report the player's look target as reachable.
                if (Vector3.Distance(player.transform.position, Actor.transform.position) < _attackRange && Actor.FieldOfView.Query(player.LookTarget, NpcFieldOfView.QueryType.CanReach)) {
                    return true;
                }
            }
            
            return false;
        }

        private void SelectPointToInvestigate() {
            // Once every area has been visited, the visited areas are added back so the search
            // cycles. If no area is picked, the status stays SelectAreaToInvestigate and the pick
            // is retried next tick.
            if (_investigationAreas.Count == 0) {
                _investigationAreas.AddRange(_alreadyInvestigated);
            }
            _currentLookTarget = null;
            _areaToInvestigate = _investigationAreas.GetRandomItem();
            if (_areaToInvestigate) {
                _investigationAreas.Remove(_areaToInvestigate);
                _alreadyInvestigated.Add(_areaToInvestigate);

                StartHuntingState(HuntingStatus.MovingToArea);
            }
        }

        private void SelectNextLookTarget() {
            // A null _currentLookTarget marks the first look in a newly chosen area, because
            // SelectPointToInvestigate clears it, so the targets are reloaded from that area.
            if (!_currentLookTarget) {
                _lookTargets.Clear();
                _lookTargets.AddRange(_areaToInvestigate.Targets);
            }

            if (_lookTargets.Count == 0) {
                SelectPointToInvestigate();
                return;
            }

            // Each target is removed once chosen, so each one is looked at once per visit. A
            // target 90 degrees away with a 60 degree limit makes the body turn first.
            _currentLookTarget = _lookTargets.GetRandomItem();
            _lookTargets.Remove(_currentLookTarget);

            if (_currentLookTarget) {
                if (GetBodyYawToLookAtPoint() > _maxHeadLookAngle) {
                    StartHuntingState(HuntingStatus.TurningToLook);
                } else {
                    StartHuntingState(HuntingStatus.LookingAround);
                }
            }
        }

        /// <summary>
        /// Steps the yaw by at most _bodyTurnSpeed * DeltaTime. It returns true when the turn is
        /// finished or there is no horizontal direction, and false while the NPC is moving or still
        /// turning.
        /// </summary>
        private bool TurnBodyTowards(PlayerActor target) {
            if (!TryGetLookAtYaw(out float targetYaw)) {
                return true;
            }

            if (Actor.IsMoving) {
                return false;
            }

            Vector2 lookRotation = Actor.KCC.GetLookRotation(pitch: true, yaw: true);
            if (Mathf.Abs(Mathf.DeltaAngle(lookRotation.y, targetYaw)) <= _bodyTurnCompletionAngle) {
                return true;
            }

            float yaw = Mathf.MoveTowardsAngle(lookRotation.y, targetYaw, _bodyTurnSpeed * Runner.DeltaTime);
            Actor.KCC.SetLookRotation(lookRotation.x, yaw);
            return false;
        }

        /// <summary>
        /// Turns each tick until within _bodyTurnCompletionAngle and then starts LookingAround. A
        /// target with no horizontal offset skips the turn.
        /// </summary>
        private void TurnBodyTowardsLookAtPoint() {
            if (!TryGetLookAtYaw(out float targetYaw)) {
                StartHuntingState(HuntingStatus.LookingAround);
                return;
            }

            Actor.LookAtSource.ClearLookAt(0);
            Vector2 lookRotation = Actor.KCC.GetLookRotation(pitch: true, yaw: true);
            float yaw = Mathf.MoveTowardsAngle(lookRotation.y, targetYaw, _bodyTurnSpeed * Runner.DeltaTime);
            Actor.KCC.SetLookRotation(lookRotation.x, yaw);

            if (Mathf.Abs(Mathf.DeltaAngle(yaw, targetYaw)) <= _bodyTurnCompletionAngle) {
                StartHuntingState(HuntingStatus.LookingAround);
            }
        }

        /// <summary>
        /// Returns 0 when there is no horizontal direction, so such a target counts as within head
        /// range.
        /// </summary>
        private float GetBodyYawToLookAtPoint() {
            if (!TryGetLookAtYaw(out float targetYaw)) {
                return 0f;
            }

            return Mathf.Abs(Mathf.DeltaAngle(Actor.KCC.GetLookRotation(pitch: false, yaw: true).y, targetYaw));
        }

        private bool TryGetLookAtYaw(out float yaw) {
            // The direction is flattened onto the XZ plane, and Atan2(x, z) gives Unity's yaw,
            // where +Z is 0 degrees; for example, a direction of (1, 0, 0) gives 90.
            Vector3 direction = _currentLookTarget.position - Actor.transform.position;
            direction.y = 0f;
            if (direction.sqrMagnitude <= Mathf.Epsilon) {
                yaw = 0f;
                return false;
            }

            yaw = Mathf.Atan2(direction.x, direction.z) * Mathf.Rad2Deg;
            return true;
        }

        /// <summary>
        /// Resetting Status to None makes the next entry begin a fresh search.
        /// </summary>
        protected override void OnExitState() {
            ExecutionTimer = NetworkTimer.None;
            Status = HuntingStatus.None;
            Actor.LookAround.StopLookingAround();
        }

        /// <summary>
        /// Render-side setup runs on each peer. The highlight is toggled only if the actor has that
        /// component, and the range mesh is sized to _attackRange.
        /// </summary>
        protected override void OnEnterStateRender() {
            ToggleWeapon(true);
            SuspiciousObjectHighlight highlight = Actor.GetComponent<SuspiciousObjectHighlight>();
            if (highlight.IsValidUnityObject()) {
                highlight.ToggleHighlight(true);
            }
            _attackRangeVisuals.Range = _attackRange;
            _attackRangeVisuals.gameObject.SetActive(true);
        }

        /// <summary>
        /// The head look-at is set only in AttackingTarget and is cleared on any other status.
        /// </summary>
        private void OnRenderStatusIdChanged() {
            if (Status == HuntingStatus.AttackingTarget) {
                _lookAtSource.position = LookAtPoint;
                Actor.LookAtSource.SetLookAt(_lookAtSource, LookAtId);
            } else {
                Actor.LookAtSource.ClearLookAt(LookAtId);
            }
        }
        protected override void OnRender() {
            // During the cooldown, progress is the timer's normalized value; otherwise it is
            // TimeInState divided by the warm-up, for example 1.5 / 3 = 0.5.
            _attackRangeVisuals.SetActivationProgress(Status == HuntingStatus.CooldownAfterAttack ? ExecutionTimer.Normalized(Runner) : TimeInState / _attackRangeActiveDelay);
            if (Status == HuntingStatus.AttackingTarget) {
                _lookAtSource.position = LookAtPoint;
            }
        }

        protected override void OnExitStateRender() {
            Actor.LookAtSource.ClearLookAt(LookAtId);
            ToggleWeapon(false);
            _attackRangeVisuals.gameObject.SetActive(false);
            SuspiciousObjectHighlight highlight = Actor.GetComponent<SuspiciousObjectHighlight>();
            if (highlight.IsValidUnityObject()) {
                highlight.ToggleHighlight(false);
            }
        }

        /// <summary>
        /// Parents the weapon to the right-hand bone without keeping its world position, so its
        /// local offset applies. When hidden, the weapon is returned under this behaviour's
        /// transform.
        /// </summary>
        private void ToggleWeapon(bool active) {
            _weaponAnimationSet.Toggle(Actor.Animator, active);
            _weaponPrefab.gameObject.SetActive(active);
            if (active) {
                Transform rightHand = Actor.Animator.GetBoneTransform(HumanBodyBones.RightHand);
                _weaponPrefab.transform.SetParent(rightHand, worldPositionStays: false);
            }
            else {
                _weaponPrefab.transform.SetParent(transform, worldPositionStays: false);    
            }
        }
    }
}
