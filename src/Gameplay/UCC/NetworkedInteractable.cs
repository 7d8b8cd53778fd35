/*
 * Raises interaction events on every peer. The peer whose local player interacts raises the
 * local-player event, then broadcasts its player through an RPC. Every other peer resolves that
 * player to its character and raises the other-player event with that character's Interact
 * ability.
 */
using Fusion;
using Bralezo.Scripts.Gameplay.Characters;
using Bralezo.Scripts.Gameplay.Network.FusionUCCFacade;
using System;
using Opsive.UltimateCharacterController.Character;
using Opsive.UltimateCharacterController.Character.Abilities;
using Opsive.UltimateCharacterController.Networking.Traits;
using UnityEngine;
using UnityEngine.Events;

namespace Bralezo.Scripts.Gameplay.UCC
{
    [Obsolete]
    public partial class NetworkedInteractable : NetworkBehaviour, INetworkInteractableMonitor
    {
        public UnityEvent<GameObject, Interact> OnLocalPlayerInteract;
        public UnityEvent<GameObject, Interact> OnOtherPlayerInteract;

        /// <summary>
        /// Calls for characters that are not the local player do nothing, so only the owning peer
        /// starts the broadcast.
        /// </summary>
        public void Interact(GameObject character, Interact interactAbility)
        {
            if (character.GetComponent<FusionCharacter>().IsLocalPlayer())
            {
                OnLocalPlayerInteract?.Invoke(character, interactAbility);
                // Sent after the local event has been raised; the RPC reaches every peer,
                // including this one.
                InteractRpc(Runner.LocalPlayer);
            }
        }

        /// <summary>
        /// Every other peer raises the other-player event with the interacting player's character;
        /// the interacting peer already raised the local one.
        /// </summary>
        [Rpc(RpcSources.All, RpcTargets.All)]
        private void InteractRpc(PlayerRef player)
        {
            if (player == Runner.LocalPlayer || !Runner.TryGetPlayerObject(player, out NetworkObject character))
            {
                return;
            }

            // Assumes the player object carries an UltimateCharacterLocomotion that has an
            // Interact ability.
            OnOtherPlayerInteract?.Invoke(character.gameObject, character.GetComponent<UltimateCharacterLocomotion>().GetAbility<Interact>());
        }
    }
}
