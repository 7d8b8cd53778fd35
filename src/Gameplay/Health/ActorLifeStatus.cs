using System;
using System.Runtime.InteropServices;
using Fusion;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.Gameplay.GameEvents;
using Bralezo.Scripts.Gameplay.Inventory.ItemUsage.UseActionImplementations.Hitting.Base;
using GodspearP.GTween;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Health
{
    public partial class ActorLifeStatus : ActorNetworkComponent
    {
        /// <summary>
        /// Raised on each peer when the local copy of the state changes, both for local requests
        /// and for network updates.
        /// </summary>
        public event Action<LifeStateChangedData> LifeStateChangedLocal;

        [SerializeField] private bool _despawnOnDeath;
        /// <summary>
        /// When set, a knockout request becomes death, so this actor never enters KnockedOut.
        /// </summary>
        [SerializeField] private bool _skipKnockout;
        [SerializeField] private float _despawnDelay = 5f;

        private LifeState _localLifeState;
        private int _despawnTweenId;

        [Networked] public LifeState LifeState { get; private set; }

        public override void Spawned()
        {
            // Brings local state and listeners in line with the networked value for late joiners
            // and proxies.
            ChangeLocalLifeState(LifeState);
        }

        public void RequestLifeStateChange(NetworkObject requester, LifeState stateToChangeTo, float bloodSpawnMultiplier = 1, bool isSilent = false)
        {
            RequestLifeStateChange(requester, stateToChangeTo, false, default, bloodSpawnMultiplier, isSilent);
        }
        public void RequestLifeStateChange(NetworkObject requester, LifeState stateToChangeTo, NetworkedItemHitData hitData, float bloodSpawnMultiplier = 1, bool isSilent = false)
        {
            RequestLifeStateChange(requester, stateToChangeTo, true, hitData, bloodSpawnMultiplier, isSilent);
        }

        private void RequestLifeStateChange(NetworkObject requester, LifeState stateToChangeTo, bool causedByHit, NetworkedItemHitData hitData, float bloodSpawnMultiplier, bool isSilent)
        {
            // Ignore resimulations so a request isn't processed twice.
            if (Runner.IsResimulation)
                return;
            
            // Remapped before the equality check, so knocking out an already dead actor with this
            // flag does nothing.
            if (stateToChangeTo == LifeState.KnockedOut && _skipKnockout)
            {
                stateToChangeTo = LifeState.Dead;
            }
            
            // Requests for the current state are dropped, so no event or RPC is sent.
            if (LifeState == stateToChangeTo)
                return;

            // Switch to the new state locally first so further changes run smoothly (sequentially),
            // then send the change over the network.
            var data = new LifeStateChangedData(requester, LifeState, stateToChangeTo, causedByHit, bloodSpawnMultiplier, hitData, isSilent);
            // Applying locally first lets the requester see the change immediately; the RPC echo
            // is then ignored by the equality check in ChangeLocalLifeState.
            ChangeLocalLifeState(data);
            RPC_ChangeLifeState(data);
        }

        /// <summary>
        /// Every peer applies the change (the requester already has, so its echo is dropped there) and
        /// announces it on the game's event bus; the state authority then despawns a dead actor.
        /// </summary>
        [Rpc(RpcSources.All, RpcTargets.All)]
        private void RPC_ChangeLifeState(LifeStateChangedData data)
        {
            ChangeLocalLifeState(data);

            var lifeStateChanged = GameEvent.GetFromPool<LifeStateChangedEvent>();
            lifeStateChanged.Actor = Actor;
            lifeStateChanged.LifeState = data.LifeState;
            lifeStateChanged.ChangeData = data;
            lifeStateChanged.Publish();

            DespawnIfDead();
        }

        private void DespawnIfDead()
        {
            if (!HasStateAuthority) return;
            
            if (LifeState != LifeState.Dead)
                return;
            
            if (!_despawnOnDeath)
                return;
            
            // Cancel previous despawn timer if any.
            LeanTween.cancel(_despawnTweenId);

            // Each new death restarts the timer, so despawn happens _despawnDelay seconds after
            // the last call.
            _despawnTweenId = LeanTween.delayedCall(_despawnDelay, () =>
            {
                Runner.Despawn(Object);
            }).id;
        }

        private void ChangeLocalLifeState(LifeState lifeState)
        {
            // Synthetic changes have no requester and no hit, and are silent, so effects can tell
            // them from real hits.
            ChangeLocalLifeState(new LifeStateChangedData(null, _localLifeState, lifeState, false, 1, default, true));
        }
        private void ChangeLocalLifeState(LifeStateChangedData data)
        {
            // Repeated arrivals of the same state, such as the RPC echo, raise no second event.
            if (_localLifeState == data.LifeState)
                return;
            
            _localLifeState = data.LifeState;
            
            // Changed LifeState doesn't go through visual interpolation buffer, so do it manually.
            LifeState = _localLifeState;

            LifeStateChangedLocal?.Invoke(data);
        }
    }

    /// <summary>
    /// All fusion network structs must contain 1 or more fields, the total amount of bytes must be divisible by 4 (so 4, 8, 12, etc.),
    /// and can only hold supported Networked types.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 48)]
    [NetworkStructWeaved(48/4)]
    // ReSharper disable CompareOfFloatsByEqualityOperator
    // ReSharper disable EqualExpressionComparison
    public struct LifeStateChangedData : INetworkStruct
    {
        /// <summary>
        /// Offsets: id 0, states 4 and 8, hit flag 12, 24-byte hit data 16 to 40, silent flag 40,
        /// multiplier 44, totalling 48 bytes or 12 words.
        /// </summary>
        [field: FieldOffset(0)] public NetworkId RequesterId { get; private set; }
        [field: FieldOffset(4)] public LifeState PreviousLifeState { get; private set; }
        [field: FieldOffset(8)] public LifeState LifeState { get; private set; }
        [field: FieldOffset(12)] public bool CausedByItemHit { get; private set; }
        [field: FieldOffset(16)] public NetworkedItemHitData HitData { get; private set; }
        [field: FieldOffset(40)] public bool IsSilent { get; private set; }
        [field: FieldOffset(44)] public float BloodSpawnMultiplier { get; set; }

        public LifeStateChangedData(NetworkObject requester, LifeState previousLifeState, LifeState lifeState, bool causedByHit, float bloodSpawnMultiplier = 1, NetworkedItemHitData hitData = default, bool isSilent = false)
        {
            // With no requester the id stays default, which receivers must handle as an unknown
            // source.
            RequesterId = requester != null ? requester.Id : default;
            PreviousLifeState = previousLifeState;
            LifeState = lifeState;
            CausedByItemHit = causedByHit;
            HitData = hitData;
            BloodSpawnMultiplier = bloodSpawnMultiplier;
            IsSilent = isSilent;
        }
    }
}
