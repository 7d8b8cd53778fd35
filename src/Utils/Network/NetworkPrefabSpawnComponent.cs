/*
 * On the game-ready event, a server spawns the chosen prefab at this transform's position and
 * rotation. It then passes the new object to the first matching spawned handler.
 */
using System;
using Fusion;
using Bralezo.Scripts.Gameplay;
using UnityEngine;
using UnityEngine.Serialization;

namespace Bralezo.Scripts.Utils.Network
{
    public class NetworkPrefabSpawnComponent : MonoBehaviour
    {
        [FormerlySerializedAs("_prefabRef")] public NetworkPrefabRef PrefabToSpawn;
        public NetworkContextEventHandlers<NetworkObject> OnSpawned;
        
        private void OnEnable()
        {
            GameManager.OnGameReadyToStart.Subscribe(() =>
            {
                if (GameManager.Runner.IsServer == false)
                    return;

                NetworkObject spawned = GameManager.Runner.Spawn(PrefabToSpawn, transform.position, transform.rotation);
                // Handlers run only after a successful spawn; a null result is ignored.
                if (spawned != null)
                {
                    OnSpawned?.Invoke(spawned, spawned);
                }
            }, true);
        }
    }
}
