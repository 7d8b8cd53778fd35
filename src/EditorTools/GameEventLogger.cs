/*
 * Logs game events to the Unity console while the component is enabled. It adds its listener on
 * enable and removes it on disable. Nothing is printed unless LoggingActive is set.
 */
using System.Collections.Generic;
using System.Linq;
using Bralezo.Scripts.Gameplay.GameEvents;
using UnityEngine;

namespace Bralezo.Scripts.EditorTools
{
    public class GameEventLogger : MonoBehaviour
    {
        public List<string> EventsFilter { get; set; } = new List<string>();
        public bool LoggingActive { get; set; }

        private void OnEnable()
        {
            GameEvent.AddListener<GameEvent>(HandleGameEvent);
        }

        private void OnDisable()
        {
            GameEvent.RemoveListener<GameEvent>(HandleGameEvent);
        }

        private void HandleGameEvent(GameEvent gameEvent)
        {
            if (LoggingActive)
            {
                // An empty filter lets every event through. Otherwise the event's short type name,
                // with no namespace, must equal a list entry exactly, including case.
                if (EventsFilter.Count == 0 || EventsFilter.Contains(gameEvent.GetType().Name))
                {
                    Debug.Log($"[{gameEvent.GetType().Name}] {gameEvent}");
                }
            }
        }
    }
}
