using System.Runtime.InteropServices;
using Fusion;
using Bralezo.Scripts.Utils.Attributes;
using Opsive.Shared.Utility;
using Opsive.UltimateCharacterController.Networking.Traits;
using Opsive.UltimateCharacterController.Traits;
using Opsive.UltimateCharacterController.Traits.Damage;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Network.FusionUCCFacade
{
    [System.Obsolete("UCC networked health is deprecated, please use the new NetworkedHealth component instead.")]
    public partial class NetworkedHealthUCC : NetworkBehaviour, INetworkHealthMonitor
    {
        [SerializeField] [AutoAssign(false)] private Opsive.UltimateCharacterController.Traits.Health _localHealthComponent;
        [SerializeField] [AutoAssign(autoAssignInPrefabOnly: true)] private NetworkObjectIdentifierCollection _identifiersCollection;
        [Networked, OnChangedRender(nameof(OnNetworkedHealthChanged))] private float _networkedHealth { get; set; }

        /// <summary>
        /// Explicit layout packs the fields back to back: a float is 4 bytes and a Vector3 is 12,
        /// so Position spans 4..15, Direction 16..27, Force 28..39, and the size of 60 must cover
        /// the last field ending at 60.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 60)]
        public struct HealthChangeData : INetworkStruct
        {
            [FieldOffset(0)] public float Amount;
            [FieldOffset(4)] public Vector3 Position;
            [FieldOffset(16)] public Vector3 Direction;
            [FieldOffset(28)] public Vector3 Force;
            [FieldOffset(40)] public float ForceMagnitude;
            [FieldOffset(44)] public int Frames;
            [FieldOffset(48)] public float Radius;
            // Network objects require the use of IDs instead of references, since the referenced object might not exist at the same time on the other client.
            [FieldOffset(52)] public NetworkId AttackerID;
            /// <summary>
            /// A value of -1 means no hit collider; any other value is looked up in the identifier
            /// collection.
            /// </summary>
            [FieldOffset(56)] public int HitColliderID;
        }

        /// <summary>
        /// Without a local Health component nothing can be mirrored, so the spawn stops here and
        /// the health value is never read.
        /// </summary>
        public override void Spawned()
        {
            base.Spawned();

            if (_localHealthComponent == null)
            {
                Debug.LogError($"[NetworkedHealthUCC] No local health component assigned on {gameObject.name}.");
                return;
            }

            // Safe to call on the client, as the state authority will be assigned by then
            if (HasStateAuthority)
                _networkedHealth = _localHealthComponent.HealthValue;

            // Applying the networked value straight away means late joiners see the current
            // health, and a character that spawns already dead is shown dead with no force
            // applied.
            OnNetworkedHealthChanged();
            if (_networkedHealth <= 0)
            {
                DieLocally(new HealthChangeData()
                {
                    Position = transform.position,
                    Force = Vector3.zero,
                });
            }
        }

        private void OnNetworkedHealthChanged()
        {
            // Sync local UCC health comp with networked value
            _localHealthComponent.HealthValue = _networkedHealth;
        }

        // Clients can use this function to request damage by calling an RPC. --> Clients can use either call internally based on their StateAuthority status.
        public void RequestDamage(HealthChangeData data)
        {
            // Damage to a dead character is dropped before any RPC is sent.
            if (_networkedHealth <= 0)
                return;

            RPC_SendDamageRequest(data);
        }

        public void RequestRevive()
        {
            // Revival is only requested while health is zero or below.
            if (_networkedHealth > 0)
                return;

            RPC_SendReviveRequest();
        }

        /// <summary>
        /// Every peer plays the damage on its local UCC health, which also dies when it runs out;
        /// the state authority keeps the networked value in step for late joiners.
        /// </summary>
        [Rpc(RpcSources.All, RpcTargets.All)]
        private void RPC_SendDamageRequest(HealthChangeData data)
        {
            DamageLocally(data);

            if (HasStateAuthority)
                _networkedHealth = _localHealthComponent.HealthValue;
        }

        [Rpc(RpcSources.All, RpcTargets.All)]
        private void RPC_SendReviveRequest()
        {
            ReviveLocally();

            if (HasStateAuthority)
                _networkedHealth = _localHealthComponent.HealthValue;
        }

        private void DamageLocally(HealthChangeData data)
        {
            GameObject attacker = null;
            NetworkObject attackerNetObj = null;
            // A default NetworkId means there is no attacker; if the attacker object no longer
            // exists, the damage is applied without one.
            if (data.AttackerID != default && Runner.TryFindObject(data.AttackerID, out attackerNetObj))
                attacker = attackerNetObj.gameObject;

            Collider hitCollider = null;
            if (data.HitColliderID != -1)
                _identifiersCollection.TryGetIdentifierAs(data.HitColliderID, out hitCollider);

            // perform locally
            DamageData damageData = GenericObjectPool.Get<DamageData>();
            damageData.SetDamage(data.Amount, data.Position, data.Direction, data.ForceMagnitude, data.Frames, data.Radius, attacker, attackerNetObj, hitCollider);
            _localHealthComponent.OnDamage(damageData);
            GenericObjectPool.Return(damageData);
        }

        private void DieLocally(HealthChangeData data)
        {
            GameObject attacker = null;
            
            NetworkObject attackerNetObj = null;
            if (data.AttackerID != default && Runner.TryFindObject(data.AttackerID, out attackerNetObj))
                attacker = attackerNetObj.gameObject;

            _localHealthComponent.Die(data.Position, data.Force, attacker);
        }
        
        private void ReviveLocally()
        {
            _localHealthComponent.Revive();
        }

        public void OnDamage(float amount, Vector3 position, Vector3 direction, float forceMagnitude, int frames, float radius, IDamageSource source, Collider hitCollider)
        {
            
        }

        public void Die(Vector3 position, Vector3 force, GameObject attacker)
        {
            
        }

        public void Heal(float amount)
        {
            
        }
    }
}
