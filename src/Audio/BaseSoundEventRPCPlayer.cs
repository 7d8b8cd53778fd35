/*
 * Networked wrapper that lets any peer play the sibling BaseSoundEvent on all peers through a
 * Fusion RPC; BaseSoundEvent.RPCPlay routes here when this component exists.
 */
using Fusion;
using UnityEngine;

namespace Bralezo.Scripts.Audio
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(BaseSoundEvent))]
    public partial class BaseSoundEventRPCPlayer : NetworkBehaviour
    {
        private BaseSoundEvent _soundEvent;

        private void Awake()
        {
            _soundEvent = GetComponent<BaseSoundEvent>();
        }

        public void Play()
        {
            RPC_Play();
        }

        [Rpc(RpcSources.All, RpcTargets.All)]
        private void RPC_Play()
        {
            _soundEvent.Play();
        }
    }
}
