using Fusion;

namespace Bralezo.Scripts.Gameplay.GameEvents
{
    /// <summary>
    /// Event for when a NetworkObject was despawned.
    /// Subscribers should handle unsubscribing from the NetworkObject.
    /// </summary>
    public class NetworkObjectDespawned : GameEvent
    {
        public NetworkObject NetworkObject { get; private set; }

        /// <summary>
        /// This creates a new instance instead of taking one from the pool, and Publish then
        /// releases it as if it were pooled.
        /// </summary>
        public static void Publish(NetworkObject networkObject)
        {
            var gameEvent = new NetworkObjectDespawned
            {
                NetworkObject = networkObject
            };
            
            gameEvent.Publish();
        }
    }
}
