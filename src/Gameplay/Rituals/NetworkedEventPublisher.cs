/*
 * Lets the state authority broadcast a NetworkedEventConfig by sending its resource id through an
 * RPC. Because InvokeLocal is set, the sender also resolves the id back to the config and raises
 * OnEventPublished.
 */
using System;
using Fusion;
using Bralezo.Scripts.Utils.Extensions;

namespace Bralezo.Scripts.Gameplay.Rituals
{
    public class NetworkedEventPublisher : NetworkBehaviour
    {
        public event Action<NetworkedEventConfig> OnEventPublished;

        public void PublishEvent(NetworkedEventConfig config)
        {
            // Calls from peers without state authority are dropped silently.
            if (!HasStateAuthority) return;
            RPC_PublishEvent(config.ToNetworkResourceId());
        }

        [Rpc(InvokeLocal = true)]
        private void RPC_PublishEvent(ushort networkerConfigId)
        {
            var config = GameManager.GetResource<NetworkedEventConfig>(networkerConfigId);
            OnEventPublished?.Invoke(config);
        }
    }
}
