/*
 * Hands a networked character to local control when this peer has input authority over it, and
 * records which ability input actions the local player starts. On spawn it gathers the
 * controller's general and item abilities. UpdateStateAuthority then runs on spawn and again on
 * every state-authority change. The input-authority peer shows first-person objects, hooks
 * matching input actions and registers itself as the HUD's local player. Other peers hide
 * first-person objects, deactivate input and keep the locomotion disabled. Started action names
 * collect without repeats, and Despawned unhooks every bound action.
 */
using System.Collections.Generic;
using System.Linq;
using Fusion;
using Bralezo.Scripts.Gameplay.Characters;
using Bralezo.Scripts.Gameplay.UI;
using Bralezo.Scripts.Utils;
using Bralezo.Scripts.Utils.Attributes;
using Bralezo.Scripts.Utils.Extensions;
using Opsive.UltimateCharacterController.Character;
using Opsive.UltimateCharacterController.Character.Abilities;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Bralezo.Scripts.Gameplay.Network.Characters.Player
{
    public class CharacterNetworkActionControls : NetworkBehaviour, IStateAuthorityChanged
    {
        [SerializeField] private List<GameObject> _firstPersonObjects = new List<GameObject>();
        [SerializeField] private List<MonoBehaviour> _firstPersonComponents = new List<MonoBehaviour>();

        [SerializeField] [AutoAssign]
        private UltimateCharacterLocomotion _characterController;
        
        [SerializeField] [AutoAssign]
        private PlayerInput _playerInput;

        private readonly List<Ability> _allAbilities = new List<Ability>();
        /// <summary>
        /// Kept so Despawned can unsubscribe exactly the actions that were hooked.
        /// </summary>
        private readonly List<InputAction> _boundActions = new List<InputAction>();
        /// <summary>
        /// Names of started ability actions; AddUnique keeps each name once no matter how often the
        /// action starts.
        /// </summary>
        private readonly List<string> _activeActions = new List<string>();

        public override void Spawned()
        {
            // Union drops an ability found in both the general and the item list, so it is checked
            // only once when binding.
            _allAbilities.AddRange(_characterController.Abilities.Union(_characterController.ItemAbilities));
            UpdateStateAuthority();
        }

        public override void Despawned(NetworkRunner runner, bool hasState)
        {
            foreach (var boundAction in _boundActions)
                boundAction.started -= OnActionStarted;
        }

        void IStateAuthorityChanged.StateAuthorityChanged()
        {
            UpdateStateAuthority();
        }

        private void UpdateStateAuthority()
        {
            // Only the peer with input authority drives this character, and the same flag enables
            // the locomotion at the end.
            if (HasInputAuthority)
            {
                SetFirstPersonObjectsEnabled(true);
                BindAbilityActions();
                // The NpcCharacter check stops an NPC this peer controls from being set as the
                // HUD's local player; nothing is assigned when no HUD exists.
                if (SingletonMonoBehaviour<GameHUD>.HasInstance && GetComponent<NpcCharacter>() == null)
                {
                    Debug.Log("Local player assigned");
                    SingletonMonoBehaviour<GameHUD>.Instance.LocalPlayer = GetComponent<PlayerCharacter>();
                }
            }
            else
            {
                SetFirstPersonObjectsEnabled(false);
            }

            // Peers without input authority leave the locomotion component disabled.
            _characterController.enabled = HasInputAuthority;
        }

        private void BindAbilityActions()
        {
            // Without a PlayerInput nothing is bound, though first-person objects and HUD
            // registration still happen.
            if (_playerInput == null)
                return;

            foreach (var action in _playerInput.actions)
            {
                foreach (var ability in _allAbilities)
                {
                    // An action is bound when any ability lists its name, and the break keeps a
                    // single subscription per action even if several abilities share that name.
                    if (ability.InputNames.Contains(action.name))
                    {
                        _boundActions.Add(action);
                        action.started += OnActionStarted;
                        break;
                    }
                }
            }
        }

        private void SetFirstPersonObjectsEnabled(bool enabled)
        {
            _firstPersonObjects.ForEach(obj => obj.SetActive(enabled));
            _firstPersonComponents.ForEach(component => component.enabled = enabled);
            // Input is only deactivated on the disabling path; enabling does not reactivate it.
            if (!enabled && _playerInput != null)
            {
                // this is needed to remove legacy "isNewest" flag for joined players so that first player prefab
                // can have it set
                _playerInput.DeactivateInput();
            }
        }

        private void OnActionStarted(InputAction.CallbackContext callbackContext)
        {
            // Runs each time a bound action enters its started phase.
            _activeActions.AddUnique(callbackContext.action.name);
        }
    }
}
