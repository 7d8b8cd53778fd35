/*
 * Publishes networked message events as the game state moves through ritual selection, ritual in
 * progress and ritual completed, but only where the networked event publisher holds state
 * authority. The started event goes out once per ritual: its flag is set when published and
 * cleared at the next ritual selection, so repeated in-progress updates stay silent.
 */
using Bralezo.Scripts.Gameplay;
using UnityEngine;

namespace Bralezo.Scripts
{
    public class UIMessagesPrinterGameState : MonoBehaviour
    {
        [SerializeField]
        private NetworkedEventConfig _ritualStartedEvent;
        [SerializeField]
        private NetworkedEventConfig _ritualCompletedEvent;
        [SerializeField]
        private NetworkedEventConfig _chooseYourRitualEvent; 

        private bool _startedEventCalled;

        private void Start() {
            GameManager.Instance.GameStateManager.CurrentGameState.Subscribe(OnGameStateUpdate);
        }

        private void OnDestroy() {
            if(GameManager.Instance == null) { return; }

            GameManager.Instance.GameStateManager.CurrentGameState.Unsubscribe(OnGameStateUpdate);
        }

        private void OnGameStateUpdate(GameStateManager.GameState gameState)
        {
            var publisher = GameManager.NetworkedEvents;
            if (publisher == null || publisher.HasStateAuthority == false) { return; }

            switch (gameState)
            {
                case GameStateManager.GameState.RitualSelection:
                {
                    publisher.PublishEvent(_chooseYourRitualEvent);
                    _startedEventCalled = false;
                }
                    break;
                case GameStateManager.GameState.RitualInProgress:
                {
                    // Already announced since the last selection, so any further RitualInProgress
                    // update is ignored.
                    if (_startedEventCalled == true) { return; }

                    publisher.PublishEvent(_ritualStartedEvent);
                    _startedEventCalled = true;
                }
                    break;
                case GameStateManager.GameState.RitualCompleted:
                {
                    publisher.PublishEvent(_ritualCompletedEvent);
                }
                    break;
            }
        }
    }
}
