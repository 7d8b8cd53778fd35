using System;
using System.Collections.Generic;
using Fusion;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace Bralezo.Scripts.Utils.Network
{
    /// <summary>
    /// Event handlers similar to RPCs, but called locally on Mono instead of as remote procedure calls.
    /// + Executes <see cref="OrderedEventHandlers"/> in sequential order, and only the first item that matches the source.
    /// + Inverse sources (e.g. emitting only on client and rendering only on host/server) are not supported since at that point it's much more efficient to use actual RPCs.
    /// </summary>
    [Serializable]
    public class NetworkContextEventHandlers<T>
    {
        [FormerlySerializedAs("PriorityEventHandlers")]
        [Tooltip("Only the first handler to match will be executed!")]
        public List<NetworkSourceTargetedEvent> OrderedEventHandlers = new List<NetworkSourceTargetedEvent>();
        
        /// <inheritdoc cref="Invoke(Fusion.NetworkObject,T)"/>
        public void Invoke(NetworkBehaviour behaviour, T parameter) => Invoke(behaviour.Object, parameter);
        
        public void Invoke(NetworkObject networkObject, T parameter)
        {
            RpcSources currentSources = GetCurrentSources(networkObject);
            
            // List order is priority, so put the most specific source combination first.
            foreach (NetworkSourceTargetedEvent handler in OrderedEventHandlers)
            {
                if (handler.Matches(currentSources) == false)
                    continue;
                
                handler.Invoke(parameter);
                // Later handlers never run once one has matched, even if they match too.
                break;
            }
        }
        
        /// <summary>
        /// Outside play mode no runner exists, so handlers are matched as if this peer held state
        /// authority.
        /// </summary>
        private RpcSources GetCurrentSources(NetworkObject networkObject)
        {
            // Not playing, so just assume state authority:
            if (Application.isPlaying == false)
                return RpcSources.StateAuthority;
            
            // A peer can hold several roles at once, such as state and input authority, so the
            // flags are OR-ed together.
            RpcSources result = 0;
            
            if (networkObject.HasStateAuthority)
            {
                result |= RpcSources.StateAuthority;
            }
            if (networkObject.HasInputAuthority)
            {
                result |= RpcSources.InputAuthority;
            }
            if (networkObject.IsProxy)
            {
                result |= RpcSources.Proxies;
            }

            return result;
        }
        
        [Serializable]
        public struct NetworkSourceTargetedEvent
        {
            [SerializeField] private RpcSources _sources;
            [SerializeField] private UnityEvent<T> _event;

            /// <summary>
            /// Matches on any shared flag, so a handler with no sources never matches.
            /// </summary>
            public bool Matches(RpcSources actualSources) => (actualSources & _sources) != 0;
            public void Invoke(T value) => _event?.Invoke(value);
        }
    }
}
