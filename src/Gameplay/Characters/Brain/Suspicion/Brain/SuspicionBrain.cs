/*
 * Runs a per-NPC suspicion state machine on Fusion network ticks. Each tick it copies the
 * detector's target into a networked id and a local reference, keeps that target for a grace delay
 * after the detector loses it, and then offers the states activation in a fixed order. The
 * suspicion level is written only on state authority into a networked property. A change callback
 * mirrors it into CurrentSuspicionLevel, which the states read; Spawned also refreshes the mirror.
 * OnCollectChildStateMachines must build _brain before FixedUpdateNetwork uses it. Other peers
 * turn the replicated id back into an object in OnSuspiciousObjectIdChanged.
 */
using System.Collections.Generic;
using Fusion;
using Fusion.Addons.FSM;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.CharacterController.LookAt;
using Bralezo.Scripts.CharacterController.NPC;
using UnityEngine;
using UnityEngine.Serialization;

namespace Bralezo.Scripts.Gameplay.Characters.Brain.Suspicion.Brain
{
    [DefaultExecutionOrder(1)]
    public class SuspicionBrain : ActorNetworkComponent<NpcActor>, IChildStateMachineOwner
    {
        /// <summary>
        /// Key that SuspicionState uses to fetch its look-at source from the actor, so every
        /// suspicion state shares one channel.
        /// </summary>
        public const int SuspicionLookAt = 1000;

        [SerializeField]
        [Tooltip("How long to keep following the last suspicious object?")]
        private float _suspiciousObjectLostDelay = 2.0f;

        [SerializeField]
        private SuspiciousObjectDetector _objectDetector;

        [SerializeField]
        private float _baseSuspicionIncreaseRate = 0.3f;

        [SerializeField]
        private float _baseSuspicionDecreaseRate = 0.2f;

        [SerializeField]
        private SuspiciousState _suspiciousState;

        [SerializeField]
        private HypnotizedState _hypnotizedState;
        
        [SerializeField]
        private PoliceSuspiciousState _policeSuspiciousState;
        
        [SerializeField]
        [Tooltip("Suspicion level where actor becomes alerted.")]
        private float _alertedThreshold = 0.7f;
        
        /// <summary>
        /// Local copy of NetworkedSuspicionLevel, written only by OnSuspicionLevelChanged; states
        /// read the current level from here.
        /// </summary>
        public Utils.ValueReferences.ValueReference<float> CurrentSuspicionLevel = new();

        [Networked, OnChangedRender(nameof(OnSuspicionLevelChanged))]
        private float NetworkedSuspicionLevel { get; set; }

        [Networked, OnChangedRender(nameof(OnSuspiciousObjectIdChanged))]
        private NetworkBehaviourId SuspiciousObjectId { get; set; }
        
        [Networked, SerializeField]
        public SuspicionProfileGroup SuspicionProfileGroup { get; set; }

        private StateMachine<SuspicionState> _brain;
        private bool _active = true;
        /// <summary>
        /// While this timer runs, the last target is kept even if the detector reports none.
        /// </summary>
        private TickTimer _preventTargetLost;

        public ISuspiciousObject SuspiciousObject { get; private set; }

        public override void Spawned()
        {
            // Pushes the replicated level into the local copy so it holds the right value before
            // any change callback.
            OnSuspicionLevelChanged();
        }

        public void OnCollectChildStateMachines(List<IStateMachine> stateMachines)
        {
            // NotSuspiciousState is built here with the decrease rate, while the other three are
            // serialized instances. Each state gets its back reference before the machine is
            // handed to the owner.
            _brain = new StateMachine<SuspicionState>("Suspicion Brain", new SuspicionState[]
            {
                new NotSuspiciousState(_baseSuspicionDecreaseRate),
                _suspiciousState,
                _hypnotizedState,
                _policeSuspiciousState
            });

            foreach (var state in _brain.States)
            {
                state.Suspicion = this;
            }

            stateMachines.Add(_brain);
        }

        public override void FixedUpdateNetwork()
        {
            // After SetActive(false), neither the target nor the states are touched until
            // reactivated.
            if (!_active) return;

            // Forced leaving drops the target and timer and forces NotSuspicious at once, skipping
            // the activation attempts below.
            if (Actor.HasFlag(NpcBehaviourFlags.ForcedLeaving))
            {
                _preventTargetLost = TickTimer.None;
                SuspiciousObjectId = default;
                SuspiciousObject = null;

                _brain.ForceActivateState<NotSuspiciousState>();
                return;
            }

            // Hunting also drops the target, but unlike forced leaving the activation attempts
            // still run.
            if (Actor.HasFlag(NpcBehaviourFlags.Hunting))
            {
                _preventTargetLost = TickTimer.None;
                SuspiciousObjectId = default;
                SuspiciousObject = null;
            }
            else if (_objectDetector.HasTarget)
            {
                // The timer restarts only when the detected object changes, so it counts from the
                // first detection of that object. With a 2 s delay, an object seen for 5 s and
                // then lost is cleared on the next tick.
                if (SuspiciousObject != _objectDetector.SuspiciousObject)
                {
                    _preventTargetLost = TickTimer.CreateFromSeconds(Runner, _suspiciousObjectLostDelay);
                }

                SuspiciousObjectId = _objectDetector.SuspiciousObject.NetworkBehaviourId;
                SuspiciousObject = _objectDetector.SuspiciousObject;
            }
            else if (_preventTargetLost.ExpiredOrNotRunning(Runner))
            {
                _preventTargetLost = TickTimer.None;
                SuspiciousObjectId = default;
                SuspiciousObject = null;
            }

            // Offered in this order on every tick; whether each one activates depends on that
            // state's own enter and exit checks.
            _brain.TryActivateState<HypnotizedState>();
            _brain.TryActivateState<PoliceSuspiciousState>();
            _brain.TryActivateState<SuspiciousState>();
            _brain.TryActivateState<NotSuspiciousState>();
        }

        public void SetSuspicionLevel(float value)
        {
            // Only the state authority writes; other peers get the value by replication.
            if (!HasStateAuthority)
                return;

            NetworkedSuspicionLevel = value;
            // Strictly greater: with the 0.7 default, a level of 0.7 is not alerted but 0.71 is.
            Actor.SetFlag(NpcBehaviourFlags.Alerted, value > _alertedThreshold);

            // Called directly so the local copy shows the new value within this tick.
            OnSuspicionLevelChanged();
        }
        
        public float GetNormalizedDetectionDistance(ISuspiciousObject suspiciousObject)
        {
            return _objectDetector.GetNormalizedDetectionDistance(suspiciousObject);
        }

        private void OnSuspicionLevelChanged()
        {
            CurrentSuspicionLevel.Set(NetworkedSuspicionLevel);
        }

        private void OnSuspiciousObjectIdChanged()
        {
            // A default or unresolved id leaves SuspiciousObject null.
            if (Runner.TryFindBehaviour(SuspiciousObjectId, out var networkBehaviour))
            {
                SuspiciousObject = ISuspiciousObject.GetFromNetworkBehaviour(networkBehaviour);
            }
            else
            {
                SuspiciousObject = null;
            }
        }

        public void SetActive(bool active)
        {
            // Acts only on the state authority and only when the value actually changes.
            // Deactivating sets the level to 0, which also clears Alerted, and drops the target.
            if (!HasStateAuthority || active == _active)
            {
                return;
            }

            _active = active;

            if (!active)
            {
                SetSuspicionLevel(0);
                SuspiciousObject = null;
                SuspiciousObjectId = default;
            }
        }
    }
}
