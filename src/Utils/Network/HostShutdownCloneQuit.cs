/*
 * A Fusion simulation behaviour whose shutdown handler does nothing when called.
 */
using Fusion;
using UnityEngine;

namespace Bralezo.Scripts.Utils.Network
{
    public class HostShutdownCloneQuit : SimulationBehaviour
    {
        public void OnShutdown(NetworkRunner runner, ShutdownReason reason)
        {
            
        }
    }
}
