/*
 * Shows a configured popup message the first time the local player enters this trigger, as long as
 * the current ritual number is not above a configured maximum. A flag blocks repeats, and entering
 * the ritual-selection game state clears that flag when reset is enabled.
 */
using UnityEngine;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.Menus.Popups;
using Bralezo.Scripts.Gameplay;
using Bralezo.Scripts.Utils;

namespace Bralezo.Scripts
{
    [DefaultExecutionOrder(1000)]
    public class PlayerTriggerPopupOpener : MonoBehaviour 
    {
        [SerializeField] private PopupMessage _popupMessageConfig;
        [SerializeField]
        private PopupType _popupType = PopupType.GatherOfferings;
        [SerializeField]
        private int _maxRitualNumber;
        
        [SerializeField] private bool _resetOnRitualSelection = true;
        
        private bool _popupOpened;
        
        private void Awake()
        {
            GameManager.EnableIfGameBusy(this);
        }

        private void OnEnable()
        {
            // Subscribing here and unsubscribing in OnDisable means a disabled opener receives no
            // state changes.
            SingletonMonoBehaviour<GameManager>.Instance.GameStateManager.CurrentGameState.Subscribe(OnGameStateChanged);
        }

        private void OnDisable()
        {
            SingletonMonoBehaviour<GameManager>.Instance.GameStateManager.CurrentGameState.Unsubscribe(OnGameStateChanged);
        }

        private void OnGameStateChanged(GameStateManager.GameState gameState)
        {
            if (gameState == GameStateManager.GameState.RitualSelection && _resetOnRitualSelection)
            {
                _popupOpened = false;
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            // A ritual number equal to _maxRitualNumber still shows the popup. For example, with a
            // max of 2, ritual 3 is skipped.
            if (_popupOpened || GameManager.Ritual.CurrentRitualNumber > _maxRitualNumber) return;

            if (other.GetComponentInParent<PlayerActor>() == GameManager.LocalPlayer)
            {
                _popupOpened = true;
                
                _popupMessageConfig.Show();
            }
        }
    }
}
