/*
 * Forwards a networked event to an inspector-assigned UnityEvent when the published config is the
 * one set on this component, and stays subscribed to the publisher only while enabled.
 */
using Bralezo.Scripts.Utils;
using UnityEngine;
using UnityEngine.Events;

namespace Bralezo.Scripts.Gameplay.Rituals
{
    public class NetworkedEventListener : MonoBehaviour
    {
        [SerializeField] private NetworkedEventConfig _networkedEvent;
        [SerializeField] private bool _runOnlyOnHost;
        [SerializeField] private UnityEvent<NetworkedEventConfig> _onEventReceived;
        
        private void OnEnable()
        {
            GameManager.NetworkedEvents.OnEventPublished += OnNetworkEvent;
        }

        private void OnDisable()
        {
            // Skips unsubscribing once the GameManager singleton no longer exists.
            if (SingletonMonoBehaviour<GameManager>.Instance == null) return;
            
            GameManager.NetworkedEvents.OnEventPublished -= OnNetworkEvent;
        }

        private void OnNetworkEvent(NetworkedEventConfig eventConfig)
        {
            // Compares config references and ignores every other event.
            if (eventConfig != _networkedEvent) return;
            
            _onEventReceived.Invoke(eventConfig);
        }
    }
}
