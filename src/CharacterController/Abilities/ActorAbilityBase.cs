/*
 * Runs a networked ability's start and stop lifecycle on Photon Fusion. Start and stop act only
 * with input or state authority. Each start raises an activation sequence ID in a networked struct
 * and keeps a local copy, so ticks and render callbacks can tell one activation from the next.
 * UpdateAbilityStatus runs per tick; off the host it adopts the host's sequence ID and follows a
 * stop made on the host. A render-change handler turns state changes into paired started and
 * stopped render hooks, including activations that began and ended between two renders.
 */
using System.Runtime.InteropServices;
using Fusion;
using UnityEngine;

namespace Bralezo.Scripts.CharacterController.Abilities
{
    /// <summary>
    /// The fixed 16-byte layout lets the struct be a networked property, with each field in its own
    /// 4-byte slot.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 16)]
    public struct AbilityNetworkState : INetworkStruct
    {
        [FieldOffset(0)] public int ActivationSequenceId; // 4 bytes
        [FieldOffset(4)] public NetworkBool IsAbilityActive; // 4 bytes
        [FieldOffset(8)] public int StartTick; // 4 bytes
        [FieldOffset(12)] public int EndTick; // 4 bytes
        // 16 bytes total

        public float GetAbilityDuration(float deltaTime)
        {
            // Converts the tick span to seconds: StartTick 100, EndTick 130 and deltaTime 1/60
            // give 0.5. StartAbility sets both ticks to the same value, so an active ability reads
            // 0 until StopAbility moves EndTick.
            if (EndTick > StartTick)
            {
                return (EndTick - StartTick) * deltaTime;
            }
            else
            {
                return 0;
            }
        }
        
        public override string ToString()
        {
            return $"{ActivationSequenceId} - {IsAbilityActive} - {StartTick} - {EndTick}";
        }
    }

    public abstract class ActorAbilityBase : ActorNetworkComponent
    {
        public ActorAbilityGroup AbilityGroup;

        public byte AbilityId { get; set; } // Do not change after spawning
        public bool IsAbilityActive { get; private set; }

        protected bool HasInputOrStateAuthority => HasInputAuthority || HasStateAuthority;
        /// <summary>
        /// True when the networked sequence ID equals the one this peer last started or adopted.
        /// </summary>
        protected bool IsInNetworkedState => _localActivationSequenceId == NetworkedAbilityState.ActivationSequenceId;
        
        [Networked]
        [OnChangedRender(nameof(OnAbilityStateChangedRender))]
        public AbilityNetworkState NetworkedAbilityState { get; private set; }
        
        /// <summary>
        /// These two fields track which activation the render hooks have shown, kept apart from the
        /// simulated IsAbilityActive.
        /// </summary>
        private bool _renderActive;
        private int _localActivationSequenceId;
        private int _renderActivationSequenceId;
     
        /// <summary>
        /// Sealed, so subclasses do their setup in InitializeAbility instead.
        /// </summary>
        protected sealed override void OnAwake()
        {
            InitializeAbility();
        }

        public override void Spawned()
        {
            // Ensure that late joiners are up to date
            OnAbilityStateChangedRender();
        }

        protected virtual void InitializeAbility()
        {
        }

        public virtual bool CanStartAbility() => !IsAbilityActive && HasInputOrStateAuthority;
        /// <summary>
        /// Stopping also requires that the render side has already started this same activation, so
        /// a stop cannot land before OnAbilityStartedRender has run for it.
        /// </summary>
        public virtual bool CanStopAbility() => IsAbilityActive && HasInputOrStateAuthority && _renderActive && _renderActivationSequenceId == _localActivationSequenceId;

        public bool TryStartAbility()
        {
            if (CanStartAbility())
            {
                StartAbility();
                return true;
            }

            OnTryStartAbilityFailed();
            return false;
         }
        
        protected virtual void OnTryStartAbilityFailed()
        {
            // Dummy
        }
        
        public bool TryStopAbility()
        {
            if (CanStopAbility())
            {
                StopAbility();
                return true;
            }
            
            return false;
         }
        
        /// <summary>
        /// Unlike TryStartAbility, this skips any CanStartAbility override and checks only the base
        /// conditions.
        /// </summary>
        public void StartAbility()
        {
            if (IsAbilityActive || !HasInputOrStateAuthority)
            {
                return;
            }

            IsAbilityActive = true;
            
            // The property returns a struct copy, so the code edits a local and writes it back
            // whole; assigning to the property's fields directly does not compile.
            var state = NetworkedAbilityState;
            state.IsAbilityActive = true;
            state.StartTick = Runner.Tick;
            state.EndTick = Runner.Tick;
            // Each start gets a new ID, for example 4 after 3, which is how other peers tell a
            // fresh activation from the previous one.
            state.ActivationSequenceId++;

            NetworkedAbilityState = state;
            
            _localActivationSequenceId = state.ActivationSequenceId;
            Actor.Debug.Log(this, "AbilityStarted");
            OnAbilityStarted();
        }

        public void StopAbility()
        {
            if (!IsAbilityActive || !HasInputOrStateAuthority)
            {
                return;
            }
            
            Actor.Debug.Log(this, "AbilityStopped");
            // The stop hook runs before IsAbilityActive is cleared, so overrides still see the
            // ability as active.
            OnAbilityStopped();
            IsAbilityActive = false;

            var state = NetworkedAbilityState;
            state.IsAbilityActive = false;
            state.EndTick = Runner.Tick;

            NetworkedAbilityState = state;
        }
        
        protected virtual void OnAbilityStarted()
        {
            // Dummy
        }
        
        protected virtual void OnAbilityStopped()
        {
            // Dummy
        }
        
        /// <summary>
        /// Forward ticks reconcile with the host and then run UpdateAbilityStatus(). Resimulated
        /// ticks only run SimulateAbilityStatus.
        /// </summary>
        public void UpdateAbilityStatus(bool isForwardTick)
        {
            if (isForwardTick)
            {
                if (!HasStateAuthority)
                {
                    // Check if the sequence id is increased on the host (only true if yet ON the host)
                    if (NetworkedAbilityState.ActivationSequenceId > _localActivationSequenceId)
                    {
                        Actor.Debug.LogWarning(this, $"Activation sequence id from host is {NetworkedAbilityState.ActivationSequenceId} (local={_localActivationSequenceId})!");
                        _localActivationSequenceId = NetworkedAbilityState.ActivationSequenceId;
                    }

                    // The host reports this same activation as stopped while this peer still runs
                    // it, so the peer stops locally. StopAbility acts only with input authority.
                    if (NetworkedAbilityState.ActivationSequenceId == _localActivationSequenceId && IsAbilityActive && !NetworkedAbilityState.IsAbilityActive)
                    {
                        Actor.Debug.Log(this, "Stopping ability because stopped on host ");
                        StopAbility();
                    }
                }
                
                UpdateAbilityStatus();
            }
            else
            {
                SimulateAbilityStatus();
            }
        }

        protected virtual void UpdateAbilityStatus()
        {
        }

        protected virtual void SimulateAbilityStatus()
        {
            
        }

        /// <summary>
        /// Reconciles the render hooks with the current state whenever the networked struct
        /// changes, and once on spawn.
        /// </summary>
        private void OnAbilityStateChangedRender()
        {
            // Peers without either authority never call StartAbility, so they take both the active
            // flag and the sequence ID from the network. Authorities use their local values.
            var isLateJoiner = !HasInputOrStateAuthority;
            
            // Opted for late joiners to read the active status of the ability from the network state
            if (isLateJoiner)
            {
                IsAbilityActive = NetworkedAbilityState.IsAbilityActive;
            }
            
            var activationSequenceId = isLateJoiner
                ? NetworkedAbilityState.ActivationSequenceId
                : _localActivationSequenceId;
            
            // True when a different activation has arrived since the render hooks last started,
            // for example rendered ID 3 and current ID 4.
            var wasFastChange = activationSequenceId != _renderActivationSequenceId;
            
            // Ends the shown activation if the ability stopped or was replaced. With 3 rendered
            // active and 4 now active, this stops 3 and the next block starts 4.
            if (_renderActive && (!IsAbilityActive || wasFastChange))
            {
                Actor.Debug.Log(this, "AbilityStoppedRender");
                OnAbilityStoppedRender();
                _renderActive = false;
            }

            if (!_renderActive && IsAbilityActive)
            {
                Actor.Debug.Log(this, "AbilityStartedRender");
                OnAbilityStartedRender();
                _renderActivationSequenceId = activationSequenceId;
                _renderActive = true;
            }

            if (isLateJoiner)
            {
                // An activation that started and stopped between two render callbacks, for example
                // rendered 3 and now 4 inactive, skips both blocks above, so start and stop fire
                // back to back to show it once.
                if (!_renderActive && wasFastChange)
                {
                    _renderActivationSequenceId = activationSequenceId;
                    Actor.Debug.Log(this, "AbilityStartedRender (trigger)");
                    OnAbilityStartedRender();
                    
                    Actor.Debug.Log(this, "AbilityStoppedRender (trigger)");
                    OnAbilityStoppedRender();
                }
            }
        }
        
        protected virtual void OnAbilityStartedRender()
        {
            // Dummy
        }
        
        protected virtual void OnAbilityStoppedRender()
        {
            // Dummy
        }
    }

    /// <summary>
    /// AssignActor casts the base actor to T, which throws if the actor is of another type.
    /// </summary>
    public abstract class ActorAbilityBase<T> : ActorAbilityBase where T : ActorController
    {
        [field: System.NonSerialized] public T Actor { get; private set; }

        protected override void AssignActor()
        {
            base.AssignActor();
            Actor = (T) base.Actor;
        }
    }
}
