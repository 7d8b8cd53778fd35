/*
 * Connects a Photon Fusion NetworkBehaviour to the UCC character networking interfaces and answers
 * authority questions from Fusion's flags. "Server" means holding state authority over this
 * object. "Authority", "local player" and "spectator" are all decided by input authority.
 */
using Fusion;
using Opsive.Shared.Networking;
using Opsive.UltimateCharacterController.Character;
using Opsive.UltimateCharacterController.Networking.Character;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Network.FusionUCCFacade
{
    public class FusionCharacter : NetworkBehaviour, INetworkCharacter, INetworkInfo
    {
        #region UCC Network Info Interface
        bool INetworkInfo.IsServerAuthoritative()
        {
            // False before a runner is attached (Runner is null), and false in Fusion's Shared
            // mode, where each client holds authority over its own objects.
            return Runner != null && Runner.GameMode != GameMode.Shared;
        }

        bool INetworkInfo.IsServer()
        {
            return HasStateAuthority;
        }

        bool INetworkInfo.HasAuthority()
        {
            return HasInputAuthority;
        }

        /// <summary>
        /// Uses the same test as INetworkInfo.HasAuthority, but it is public rather than an
        /// explicit interface member, so callers can reach it on the class itself.
        /// </summary>
        public bool IsLocalPlayer()
        {
            return HasInputAuthority;
        }

        bool INetworkInfo.IsSpectator()
        {
            // This is the exact negation of input authority. On a host, a remote player's
            // character is therefore reported as a spectator even though the host holds its state
            // authority.
            return !HasInputAuthority;
        }
        #endregion
        
        #region UCC Network Character Interface
        void INetworkCharacter.ChangeModels(int modelIndex)
        {
            
        }

        void INetworkCharacter.ExecuteBoolEvent(string eventName, bool value)
        {
           
        }

        void INetworkCharacter.PushRigidbody(Rigidbody targetRigidbody, Vector3 force, Vector3 point)
        {
            
        }

        void INetworkCharacter.ResetRotationPosition()
        {
          
        }

        void INetworkCharacter.SetActive(bool active, bool uiEvent)
        {
            
        }

        void INetworkCharacter.SetPosition(Vector3 position, bool snapAnimator)
        {
         
        }

        void INetworkCharacter.SetPositionAndRotation(Vector3 position, Quaternion rotation, bool snapAnimator, bool stopAllAbilities)
        {
         
        }

        void INetworkCharacter.SetRotation(Quaternion rotation, bool snapAnimator)
        {
           
        }
        #endregion
    }
}
