/*
 * Lets a network object or behaviour despawn itself through the runner it belongs to.
 */
using Fusion;

namespace Bralezo.Scripts.Utils.Extensions
{
    public static class NetworkBehaviourExtensions
    {
        public static void Despawn(this NetworkObject networkObject) => networkObject.Runner.Despawn(networkObject);
        public static void Despawn(this NetworkBehaviour behaviour) => behaviour.Runner.Despawn(behaviour.Object);
    }
}
