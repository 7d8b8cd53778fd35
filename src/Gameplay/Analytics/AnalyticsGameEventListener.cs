/*
 * While enabled, forwards every published AnalyticsGameEvent to Unity Analytics as a CustomEvent
 * built from the event's name and parameters.
 */
using GodspearP.UAnalytics;
using GodspearP.UServices;
using Bralezo.Scripts.Gameplay.GameEvents;
using Bralezo.Scripts.Utils;
using UnityEngine;
using CustomEvent = Unity.Services.Analytics.CustomEvent;

namespace Bralezo.Scripts.Gameplay.Analytics
{
    public class AnalyticsGameEventListener : MonoBehaviour
    {
        private void OnEnable()
        {
            GameEvent.AddListener<AnalyticsGameEvent>(OnAnalyticsEvent);

            // Services setup is requested on every enable, after the listener is registered.
            UServicesManager.Setup();
        }

        private void OnDisable()
        {
            GameEvent.RemoveListener<AnalyticsGameEvent>(OnAnalyticsEvent);
        }

        /// <summary>
        /// Events are dropped before a GameManager exists and on clients. When Runner is null the
        /// null-conditional comparison is false and the event is still sent, so only a runner that
        /// is not the server suppresses it.
        /// </summary>
        private void OnAnalyticsEvent(AnalyticsGameEvent analyticsEvent)
        {
            // Not initialized (e.g. scene not loaded yet)
            if (!SingletonMonoBehaviour<GameManager>.HasInstance || GameManager.Runner?.IsServer == false)
            {
                return;
            }
            
            Debug.Log($"Analytics event received: {analyticsEvent}");
            
            var customEvent = new CustomEvent(analyticsEvent.EventName);
            analyticsEvent.AddParametersToEvent(customEvent);
            
            UAnalytics.SendEvent(customEvent);
        }
    }
}
