/*
 * Puts UCC's respawner-monitor network interface on a Fusion NetworkBehaviour; Respawn receives a
 * position, a rotation and a transform-change flag.
 */
using Fusion;
using Opsive.UltimateCharacterController.Networking.Traits;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Network.FusionUCCFacade
{
    public class FusionRespawnerMonitor : NetworkBehaviour, INetworkRespawnerMonitor
    {
        void INetworkRespawnerMonitor.Respawn(Vector3 position, Quaternion rotation, bool transformChange)
        {
          
        }
    }
}
