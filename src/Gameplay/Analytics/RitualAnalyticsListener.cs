/*
 * Counts player deaths into the active ritual's analytics data by listening for life-state changes
 * while enabled.
 */
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.Gameplay.GameEvents;
using Bralezo.Scripts.Gameplay.Health;using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Analytics
{
    public class RitualAnalyticsListener : MonoBehaviour
    {
        private void OnEnable()
        {
            GameEvent.AddListener<LifeStateChangedEvent>(OnLifeStateChanged);
        }

        private void OnDisable()
        {
            GameEvent.RemoveListener<LifeStateChangedEvent>(OnLifeStateChanged);
        }

        private void OnLifeStateChanged(LifeStateChangedEvent lifeStateChanged)
        {
            // Deaths of non-player actors, non-death changes, and deaths with no active ritual are
            // not counted.
            if (lifeStateChanged.Actor is PlayerActor && lifeStateChanged.HasDied && GameManager.Ritual.ActiveRuntimeRitual.Value != null)
            {
                GameManager.Ritual.ActiveRuntimeRitual.Value.AnalyticsData.PlayerDeaths++;
            }
        }
    }
}
