/*
 * Tracks the player actors in a session. Each joining player gets a colour slot, the local player
 * and the network runner it came from are remembered, and events are raised for joins, leaves and
 * local assignment. While a game is busy, every join and leave also recomputes the shared
 * difficulty player count. For the local player that recompute is also queued once for when the
 * game becomes ready.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fusion;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.Gameplay.Network.Characters.Player;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay
{
    public class PlayerRegistry
    {
        /// <summary>
        /// Number of colour slots, whose ids run from 0 to 3.
        /// </summary>
        private const int ColorCount = 4;

        public List<PlayerActor> Players { get; } = new List<PlayerActor>();
        public PlayerActor LocalPlayer { get; private set; }
        public PlayerNamesManager PlayerNames { get; private set; }
        
        public event Action<PlayerActor> LocalPlayerAssigned;
        public event Action<PlayerActor> PlayerJoined;
        public event Action<PlayerActor> PlayerLeft;
        public int PlayerCount => Players.Count;
        
        public PlayerRegistry(PlayerNamesManager playerNames)
        {
            PlayerNames = playerNames;
        }
        
        public void Register(PlayerActor player)
        {
            // The colour is picked before the player is added, so the newcomer's own current
            // colour id does not block a slot.
            player.Customization.ApplyColors(this.FindAvailableColorId());
            this.Players.Add(player);
            
            if (GameManager.IsGameBusy)
            {
                // If the game is busy, update the player name in the PlayerNames manager.
                player.PlayerName.Set(this.PlayerNames.GetOrGeneratePlayerName(player.Object.InputAuthority));
            }
            
            if (player.HasInputAuthority)
            {
                // Runner comes from the local player, so it stays null until that player
                // registers.
                this._runner = player.Object.Runner;
                player.name = $"[LocalPlayer] {player.Object.InputAuthority}";
                Debug.Log($"Assigning local player: {player.name}");
                this.LocalPlayer = player;
                
                this.LocalPlayerAssigned?.Invoke(player);
                GameManager.OnGameReadyToStart.ExecuteOnce(UpdateDifficultyPlayerCount);
            }
            else
            {
                player.name = $"[RemotePlayer] {player.Object.InputAuthority}";
            }

            if (GameManager.IsGameBusy) UpdateDifficultyPlayerCount();
            
            this.PlayerJoined?.Invoke(player);
        }
        
        /// <summary>
        /// Example: with players on ids 0 and 2 the free list is [1, 3] and 1 is returned; when all
        /// four are taken the list is empty, FirstOrDefault yields 0, and slot 0 is shared.
        /// </summary>
        private int FindAvailableColorId()
        {
            var colorIds = new List<int>();
            for (var i = 0; i < ColorCount; ++i)
            {
                colorIds.Add(i);
            }
            
            foreach (var p in this.Players)
            {
                colorIds.Remove(p.Customization.CurrentColorId);
            }

            return colorIds.FirstOrDefault();
        }

        public void Unregister(PlayerActor player)
        {
            Debug.Log($"Player left: {player.name}");
            // LocalPlayer and Runner are not reset here.
            this.Players.Remove(player);
            
            this.PlayerLeft?.Invoke(player);
            if (GameManager.IsGameBusy) UpdateDifficultyPlayerCount();
        }
        
        private NetworkRunner _runner;
        public NetworkRunner Runner => _runner;
        
        /// <summary>
        /// Floors the count at 1 in single-player mode and at 2 otherwise, so one player without
        /// that mode gives 2 and three players give 3; a fixed-count setting leaves the value
        /// untouched.
        /// </summary>
        private void UpdateDifficultyPlayerCount()
        {
            if (GameManager.Settings.SharedGameValues.UseFixedDifficultyPlayerCount)
            {
                return;
            }
            GameManager.DifficultyPlayerCount.Set(Mathf.Max(this.PlayerCount, GameManager.Settings.SharedGameValues.SinglePlayerMode? 1 : 2));
        }

        public PlayerActor GetPlayer(PlayerRef playerRef)
        {
            // Returns null when no registered player has that input authority.
            return Players.FirstOrDefault(p => p.Object.InputAuthority == playerRef);
        }
    }
}
