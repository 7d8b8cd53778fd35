using System;
using Fusion;
using Opsive.UltimateCharacterController.Character;
using UnityEngine;
using UnityEngine.Serialization;

namespace Bralezo.Scripts.Gameplay.Characters
{
    [Obsolete]
    public abstract partial class GameCharacter : NetworkBehaviour
    {
        protected UltimateCharacterLocomotion Locomotion { get; set; }

        private void Awake()
        {
            // Locomotion stays null if no UltimateCharacterLocomotion sits on the same object.
            Locomotion = GetComponent<UltimateCharacterLocomotion>();
        }

        /// <summary>
        /// Derived classes can override the teleport; the base one forwards to an RPC.
        /// </summary>
        public virtual void TeleportTo(Vector3 position, Quaternion rotation)
        {
            RPC_TeleportTo(position, rotation);
        }

        /// <summary>
        /// Any peer may teleport the character; every peer moves it at once instead of waiting
        /// for the next state update.
        /// </summary>
        [Rpc(RpcSources.All, RpcTargets.All)]
        private void RPC_TeleportTo(Vector3 position, Quaternion rotation)
        {
            Locomotion.SetPositionAndRotation(position, rotation);
        }
    }
}
