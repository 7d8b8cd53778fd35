/*
 * On the state authority, watches the life state of every joining player and switches the game to
 * game over once all players in the registry are dead. Life-state subscriptions are added on join
 * and removed on leave, and the join and leave subscriptions are undone on despawn. If the run is
 * still marked busy, it clears that flag and publishes failed ritual and run analytics events
 * before the state change, so a later trigger does not publish them again while the flag stays
 * false.
 */
using Fusion;
using Bralezo.Scripts.Gameplay;
using Bralezo.Scripts.Gameplay.Analytics;
using Bralezo.Scripts.Gameplay.Health;
using Bralezo.Scripts.Utils;
using UnityEngine;
using AnalyticsEvents = Bralezo.Scripts.Gameplay.Analytics.AnalyticsEvents;

namespace Bralezo.Scripts
{
    public class GameOverMonitor : NetworkBehaviour
    {
        public override void Spawned()
        {
            if (!HasStateAuthority)
            {
                return;
            }

            GameManager.Players.PlayerJoined += Players_PlayerJoined;
            GameManager.Players.PlayerLeft += Players_PlayerLeft;
        }

        public override void Despawned(NetworkRunner runner, bool hasState)
        {
            if (!HasStateAuthority)
            {
                return;
            }
            if (GameManager.Players != null)
            {
                GameManager.Players.PlayerJoined -= Players_PlayerJoined;
                GameManager.Players.PlayerLeft -= Players_PlayerLeft;
            }
        }

        private void Players_PlayerLeft(Bralezo.Scripts.CharacterController.PlayerActor actor)
        {
            actor.LifeStatus.LifeStateChangedLocal -= LifeStatus_LifeStateChangedLocal;
        }

        private void Players_PlayerJoined(Bralezo.Scripts.CharacterController.PlayerActor actor)
        {
            actor.LifeStatus.LifeStateChangedLocal += LifeStatus_LifeStateChangedLocal;
            // A player who joins after game over is set to dead at once, with this monitor's
            // network object as the requester.
            if (SingletonMonoBehaviour<GameManager>.Instance.GameStateManager.CurrentGameState == GameStateManager.GameState.GameOver)
            {
                actor.LifeStatus.RequestLifeStateChange(Object, LifeState.Dead, 1, false);
            }
        }

        private void LifeStatus_LifeStateChangedLocal(LifeStateChangedData data)
        {
            // The handler is attached only on the state authority, but it checks again before
            // touching game state.
            if(!HasStateAuthority)
            {
                return;
            }
            // Any player who is not dead ends the check; an empty player list falls straight
            // through to game over.
            foreach (var player in GameManager.Players.Players)
            {
                if (player.LifeStatus.LifeState != LifeState.Dead)
                {
                    return;
                }
            }

            if (GameManager.ActiveRunData.IsBusy)
            {
                GameManager.ActiveRunData.IsBusy = false;
                AnalyticsEvents.RitualFinishedEvent.Publish(GameManager.Ritual.ActiveRuntimeRitual.Value, true);
                AnalyticsEvents.RunFinishedEvent.Publish(AnalyticsEvents.RunFinishedEvent.RunFinishedReason.Failed);
            }
            SingletonMonoBehaviour<GameManager>.Instance.GameStateManager.UpdateGameState(GameStateManager.GameState.GameOver);
        }
    }
}
