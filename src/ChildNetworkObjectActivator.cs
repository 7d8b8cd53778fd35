/*
 * When the network object spawns, it turns on every GameObject in its hierarchy that has a
 * NetworkObject, including inactive ones and this object itself.
 */
using System.Linq;
using Fusion;
using UnityEngine;

namespace Bralezo.Scripts
{
    public class ChildNetworkObjectActivator : NetworkBehaviour
    {
        private GameObject[] _networkGameObjects;
        
        public override void Spawned()
        {
            base.Spawned();
            
            // The array is filled only once, at Spawned.
            _networkGameObjects = GetComponentsInChildren<NetworkObject>(includeInactive: true).Select(x => x.gameObject).ToArray();
            foreach (var go in _networkGameObjects)
            {
                go.SetActive(true);
            }
        }
    }
}
