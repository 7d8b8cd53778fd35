/*
 * Runs inspector-set handlers when the game state turns to RitualCompleted. Only entries whose
 * RitualNumber equals the completed rituals count at that moment fire. Each matching entry
 * receives the ritual manager and that count. The game state subscription is held only while the
 * component is enabled.
 */
using System;
using System.Collections.Generic;
using Fusion;
using Bralezo.Scripts.Utils;
using Bralezo.Scripts.Utils.Network;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Rituals
{
    public class RitualCompletionListener : MonoBehaviour
    {
        [Serializable]
        private class EventsForRitual
        {
            public int RitualNumber;
            public NetworkContextEventHandlers<int> OnRitualCompleted;
        }

        [SerializeField] private bool _hostOnly;
        [SerializeField]
        private List<EventsForRitual> _events = new List<EventsForRitual>();

        private void Awake()
        {
            GameManager.EnableIfGameBusy(this);
        }

        private void OnEnable()
        {
            GameManager.Instance.GameStateManager.CurrentGameState.Subscribe(OnGameStateChanged, true);
        }

        private void OnDisable()
        {
            GameManager.Instance.GameStateManager.CurrentGameState.Unsubscribe(OnGameStateChanged);
        }

        private void OnGameStateChanged(GameStateManager.GameState gameState)
        {
            if (gameState != GameStateManager.GameState.RitualCompleted) return;

            foreach (var eventForRitual in _events)
            {
                // Several entries may share one number, and each matching entry is invoked. An
                // entry numbered 2 fires when the second ritual completes.
                if (eventForRitual.RitualNumber == GameManager.Ritual.CompletedRitualsCount)
                {
                    eventForRitual.OnRitualCompleted?.Invoke(GameManager.Ritual, GameManager.Ritual.CompletedRitualsCount);
                }
            }
        }
    }
}
