/*
 * Replicates the start of melee attacks across peers. On equip, any NetworkedMeleeAction on the
 * item gets this component as its owner. The state-authority peer increments the networked
 * AttackStarted counter on each attack. Other peers see the change through OnChangedRender and
 * replay the attack on their equipped melee action.
 */
using Fusion;
using Bralezo.Scripts.Gameplay.Network.FusionUCCFacade;
using Bralezo.Scripts.Gameplay.Network.Items.Actions;
using Bralezo.Scripts.Utils.Attributes;
using Opsive.UltimateCharacterController.Items;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Network.Items
{
    public class NetworkItemUseControls : NetworkBehaviour
    {
        [SerializeField, AutoAssign(false)]
        private FusionCharacterInventory _inventory;
        [Networked, OnChangedRender(nameof(OnNetworkAttackStarted))]
        private int AttackStarted { get; set; }
        
        private NetworkedMeleeAction _meleeAction;
        
        private void Start()
        {
            _inventory.OnEquipItemEvent.AddListener(OnEquipItem);
        }

        private void OnEquipItem(CharacterItem item, int slotID)
        {
            if (item.TryGetComponent<NetworkedMeleeAction>(out var meleeAction))
            {
                meleeAction.SetOwner(this);
                _meleeAction = meleeAction;
            }
        }

        public void OnAttackStarted()
        {
            if (HasStateAuthority)
            {
                // A counter rather than a bool, so that back-to-back attacks each change the value
                // and each trigger the change callback.
                AttackStarted += 1;
            }
        }
        
        private void OnNetworkAttackStarted()
        {
            if (!HasStateAuthority && _meleeAction != null)
            {
                _meleeAction.OnNetworkAttackStarted();
            }
        }
    }
}
