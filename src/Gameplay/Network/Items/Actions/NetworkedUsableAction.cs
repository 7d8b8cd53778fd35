/*
 * Usable action that stores a NetworkItemUseControls owner and offers OnNetworkUseStarted, which
 * calls UseItem so that a use started on another peer can be replayed here.
 */
using Bralezo.Scripts.Gameplay.Network.Items.Actions;
using Opsive.UltimateCharacterController.Character.Abilities.Items;
using Opsive.UltimateCharacterController.Items.Actions;
using Opsive.UltimateCharacterController.Items.Actions.Modules.Melee;
using UnityEngine;
using UnityEngine.Events;

namespace Bralezo.Scripts.Gameplay.Network.Items.Actions
{
    public class NetworkedUsableAction : UsableAction
    {
        private NetworkItemUseControls _owner;
        
        public void SetOwner(NetworkItemUseControls owner)
        {
            _owner = owner;
        }

        public override void StartItemUse(Use useAbility)
        {
            base.StartItemUse(useAbility);
        }

        public void OnNetworkUseStarted()
        {
            UseItem();
        }
    }
}
