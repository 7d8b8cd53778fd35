/*
 * On the server, spawns one player object per player at a random tagged spawn point and despawns
 * it when that player leaves. Spawn points are collected by tag when the first player joins and
 * after every scene load. The scene-load path also spawns each active player, and
 * SpawnPlayerObject skips anyone who already has an object, so the two paths never create a second
 * one. With no tagged points the spawner's own transform is used.
 */
using System.Collections.Generic;
using System.Linq;
using Fusion;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.Utils.Extensions;
using UnityEngine;
using GodspearP.BasicUtilities;

namespace Bralezo.Scripts.Gameplay.Network.Characters.Player
{
    public class PlayerSpawner : SimulationBehaviour, IPlayerJoined, IPlayerLeft, ISceneLoadDone
    {
        [SerializeField] private NetworkPrefabRef _playerPrefab;
        [SerializeField] private string _spawnPointTag;
        private readonly List<GameObject> _spawnPoints = new List<GameObject>();

        void IPlayerJoined.PlayerJoined(PlayerRef player)
        {
            // Spawning and despawning happen only on the server.
            if (!Runner.IsServer)
                return;

            // A count of one or fewer means this is the first player, so points are gathered once
            // rather than on every join.
            if (Runner.ActivePlayers.Count() <= 1)
                RefreshSpawnPoints();

            SpawnPlayerObject(player);
        }

        private void RefreshSpawnPoints()
        {
            _spawnPoints.Clear();
            _spawnPoints.AddRange(GameObject.FindGameObjectsWithTag(_spawnPointTag));
        }

        private void SpawnPlayerObject(PlayerRef player)
        {
            if (Runner.TryGetPlayerObject(player, out NetworkObject _))
                return; // Make sure we don't spawn the player's avatar twice.

            Transform spawnPoint = _spawnPoints.IsNullOrEmpty() ? transform : _spawnPoints.GetRandom().transform;
            var playerNetworkObject = Runner.Spawn(_playerPrefab, spawnPoint.position, spawnPoint.rotation, player);
            // Registering the object lets the TryGetPlayerObject check recognise this player on
            // later calls.
            Runner.SetPlayerObject(player, playerNetworkObject);
        }

        void IPlayerLeft.PlayerLeft(PlayerRef playerRef)
        {
            if (!Runner.IsServer)
                return;
            
            // A player with no object found through GameManager is ignored.
            var player = GameManager.Players.GetPlayer(playerRef);
            if (player != null)
                Runner.Despawn(player.Object);
        }

        public void SceneLoadDone(in SceneLoadDoneArgs sceneInfo)
        {
            if (!Runner.IsServer)
                return;
            
            RefreshSpawnPoints();

            foreach (PlayerRef player in Runner.ActivePlayers)
                SpawnPlayerObject(player);
        }
    }
}
