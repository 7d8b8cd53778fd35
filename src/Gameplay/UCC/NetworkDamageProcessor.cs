/*
 * A damage processor asset that routes hits through the networked health component instead of
 * applying them locally. Process copies the damage values into a health change record and swaps
 * the attacker and hit collider references for network identifiers. It then hands the record to
 * the target owner's NetworkedHealthUCC as a damage request.
 */
using Bralezo.Scripts.Gameplay.Network;
using Bralezo.Scripts.Gameplay.Network.FusionUCCFacade;
using Opsive.UltimateCharacterController.Traits.Damage;
using System.Collections.Generic;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.UCC
{
    [CreateAssetMenu(fileName = "NetworkDamageProcessor", 
                     menuName = "Bralezo/Gameplay/UCC/NetworkDamageProcessor")]
    public class NetworkDamageProcessor : DamageProcessor
    {
        [SerializeField] private List<DamageProcessorItemTypeData> _itemTypeDamageProcessorData;

        [SerializeField] private bool _weaponsShouldGetStuckInTarget = true;
        
        /// <summary>
        /// Because this is an asset, flipping the flag affects everything that references the same
        /// asset.
        /// </summary>
        public void ToggleStuckInTarget()
        {
            _weaponsShouldGetStuckInTarget = !_weaponsShouldGetStuckInTarget;
        }

        public override void Process(IDamageTarget target, DamageData damageData)
        {
            // Targets whose owner has no NetworkedHealthUCC receive no damage at all.
            if (!target.Owner.TryGetComponent<NetworkedHealthUCC>(out var damageTarget))
            {
                return;
            }
            
            // AttackerID falls back to the default network id when there is no damage source or
            // its owner has no NetworkObject. HitColliderID uses -1 when there is no hit collider
            // or it has no NetworkObjectIdentifier.
            var data = new NetworkedHealthUCC.HealthChangeData
            {
                Amount = damageData.Amount,
                Position = damageData.Position,
                Direction = damageData.Direction,
                ForceMagnitude = damageData.ForceMagnitude,
                Frames = damageData.Frames,
                Radius = damageData.Radius,
                AttackerID = damageData.DamageSource != null && damageData.DamageSource.SourceOwner.TryGetComponent<Fusion.NetworkObject>(out var attacker) ? attacker.Id : default,
                HitColliderID = damageData.HitCollider != null && damageData.HitCollider.TryGetComponent<NetworkObjectIdentifier>(out var identifier) ? identifier.ID : -1,
            };
            

            // Applying the damage is left to RequestDamage; this processor never changes health
            // itself.
            damageTarget.RequestDamage(data);
        }
    }
}
