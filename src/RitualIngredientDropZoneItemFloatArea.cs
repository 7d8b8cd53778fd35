/*
 * Enables item floating in the ingredient drop zone only while a ritual is in progress or waiting
 * for players to complete it, following game state changes.
 */
using Fusion;
using Bralezo.Scripts.Gameplay;
using Bralezo.Scripts.Gameplay.Rituals;
using Bralezo.Scripts.CharacterController;
using UnityEngine;


namespace Bralezo.Scripts
{
    public class RitualIngredientDropZoneItemFloatArea : ItemFloatArea
    {
        private void OnEnable()
        {
            GameManager.Instance.GameStateManager.CurrentGameState.Subscribe(OnGameStateChanged, true);
        }


        private void OnDisable()
        {
            GameManager.Instance.GameStateManager.CurrentGameState.Unsubscribe(OnGameStateChanged);
        }

        /// <summary>
        /// Only the two ritual states turn floating on; any other state switches it off.
        /// </summary>
        private void OnGameStateChanged(GameStateManager.GameState gameState)
        {
            if (gameState == GameStateManager.GameState.RitualInProgress ||
                gameState == GameStateManager.GameState.WaitingForPlayersToCompleteRitual)
            {
                IsFloatAreaActive = true;
                return;
            }

            //Default:
            IsFloatAreaActive = false;
        }
    }
}
