/*
 * Keeps the game's phase as a networked value, changed only by the state authority and mirrored on
 * each client into the local CurrentGameState. When the value changes, every client runs per-state
 * side effects: it resets the god, refreshes the ritual statues, closes the restaurant, and
 * toggles the grill fuel. Only then does it publish the new state. The first transition, to
 * WaitingForPlayersToSelectRitual, happens once GameManager reports the game ready to start.
 */
using Fusion;
using Bralezo.Scripts.Gameplay;
using Bralezo.Scripts.Utils;
using Bralezo.Scripts.Utils.ValueReferences;
using UnityEngine;

namespace Bralezo.Scripts
{
    public class GameStateManager : NetworkBehaviour, IAfterSpawned
    {
        /// <summary>
        /// The numbers leave gaps between states. Only the names are compared in this file.
        /// </summary>
        public enum GameState
        {
            None,
            WaitingForPlayersToSelectRitual = 5,
            RitualSelection = 10,
            RitualInProgress = 20,
            WaitingForPlayersToCompleteRitual = 30,
            RitualReadyToComplete = 40,
            RitualCompleted = 50,
            RitualFailed = 55,
            GameOver = 60
        }

        public ValueReference<GameState> CurrentGameState = new ValueReference<GameState>(GameState.None);

        [Networked, OnChangedRender(nameof(OnGameStateChanged))]
        private GameState NetworkedCurrentGameState { get; set; }

        /// <summary>
        /// Copies the networked value into the local mirror so subscribers start from the current
        /// phase.
        /// </summary>
        public override void Spawned()
        {
            CurrentGameState.Set(NetworkedCurrentGameState);
        }

        /// <summary>
        /// Calls from clients without state authority change nothing, and nothing is reported back
        /// to the caller.
        /// </summary>
        public void UpdateGameState(GameState newGameState)
        {
            if (HasStateAuthority)
            {
                NetworkedCurrentGameState = newGameState;
            }
        }

        private void OnGameStateChanged()
        {
            Debug.Log(
                $"Game state changed to: {NetworkedCurrentGameState} - Ritual {GameManager.Ritual.CurrentRitualNumber}");

            switch (NetworkedCurrentGameState)
            {
                case GameState.WaitingForPlayersToSelectRitual:
                    GameManager.God.SetGod(Gods.None);
                    break;
                case GameState.RitualSelection:
                    GameManager.Ritual.RefreshRitualStatuePairs();
                    break;

                case GameState.RitualReadyToComplete:
                    GameManager.Restaurant.Close();
                    break;

                case GameState.RitualFailed:
                    GameManager.Restaurant.Close();
                    break;

                case GameState.GameOver:
                    GameManager.Restaurant.Close();
                    break;
            }

            // The fuel burns only while a ritual runs or waits for completion, and every other
            // state puts it out.
            GameManager.Grill.Fuel.SetBurning(
                NetworkedCurrentGameState == GameState.RitualInProgress ||
                NetworkedCurrentGameState == GameState.WaitingForPlayersToCompleteRitual);

            // This comes last so CurrentGameState subscribers see the new state after the side
            // effects above have run.
            CurrentGameState.Set(NetworkedCurrentGameState);
        }

        public void AfterSpawned()
        {
            GameManager.OnGameReadyToStart.Subscribe(() =>
            {
                UpdateGameState(GameState.WaitingForPlayersToSelectRitual);
            }, true);
        }
    }
}
