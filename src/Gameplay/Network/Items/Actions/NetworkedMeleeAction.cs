/*
 * Links a melee weapon to a NetworkItemUseControls owner so that its attacks are replicated. When
 * a local attack starts, the owner is told, and this bumps a networked counter. On other peers the
 * owner calls OnNetworkAttackStarted, which replays the attack through UseItem. The owner must be
 * set before any attack starts or the weapon is dropped, and NetworkItemUseControls sets it on
 * equip.
 */
using Fusion;
using Bralezo.Scripts.Utils.Attributes;
using Opsive.UltimateCharacterController.Items;
using Opsive.UltimateCharacterController.Items.Actions.Modules.Melee;
using UnityEngine;
using UnityEngine.Events;

namespace Bralezo.Scripts.Gameplay.Network.Items.Actions
{
    public class NetworkedMeleeAction : Opsive.UltimateCharacterController.Items.Actions.MeleeAction
    {
        [SerializeField, AutoAssign(false)]
        private CharacterItem _characterItem;
        [SerializeField, Tooltip("-1 for default")] 
        private int _deathAnimationIndex = -1;
        [SerializeField]
        private UnityEvent _onAttackStarted;
        [SerializeField]
        private UnityEvent _onAttackCompleted;
        public int DeathAnimationIndex => _deathAnimationIndex;
        
        /// <summary>
        /// Null until SetOwner runs, which NetworkItemUseControls does when the item is equipped.
        /// </summary>
        private NetworkItemUseControls _owner;
        
        public void SetOwner(NetworkItemUseControls owner)
        {
            _owner = owner;
        }
        
        public override void OnActiveAttackStart(MeleeAttackData attackData)
        {
            base.OnActiveAttackStart(attackData);
            // When a replayed attack reaches this point on a remote peer, the owner's authority
            // check keeps the counter from rising a second time.
            _owner.OnAttackStarted();
            _onAttackStarted?.Invoke();
        }
        
        public override void OnActiveAttackComplete(MeleeAttackData attackData)
        {
            base.OnActiveAttackComplete(attackData);
            _onAttackCompleted?.Invoke();
        }

        public void OnNetworkAttackStarted()
        {
            UseItem();
        }

        public void DropOnTarget(Collider hitCollider, Vector3 hitPoint, Vector3 direction, NetworkPrefabRef droppedWeaponOnTargetPrefab)
        {
            var drop = _owner.Runner.Spawn(droppedWeaponOnTargetPrefab, hitPoint, Quaternion.LookRotation(direction.normalized, _characterItem.ThirdPersonPerspectiveItem.transform.up));
            // Parenting the drop to the struck collider makes the dropped weapon move with
            // whatever it hit.
            drop.transform.SetParent(hitCollider.transform);
            _characterItem.Remove();
        }
    }
}
