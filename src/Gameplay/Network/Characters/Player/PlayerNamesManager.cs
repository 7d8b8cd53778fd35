/*
 * Keeps a networked table from player ID to display name and applies the names to player objects.
 * On spawn a peer sets its own saved name. Setting a name writes it to the table, renames every
 * player object locally and sends an RPC so other peers do the same. Clients may only name
 * themselves, while the server may name anyone. GetOrGeneratePlayerName supplies a numbered
 * default when no name is stored, and only the server records it.
 */
using Fusion;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.Gameplay.LocalPlayer;
using Bralezo.Scripts.Utils.Extensions;

namespace Bralezo.Scripts.Gameplay.Network.Characters.Player
{
    public partial class PlayerNamesManager : NetworkBehaviour
    {
        /// <summary>
        /// Holds up to 17 entries, each name limited to 32 characters.
        /// </summary>
        [Networked, Capacity(17)] private NetworkDictionary<int, NetworkString<_32>> PlayerIdToName { get; }

        [System.Obsolete]
        public static string LocalPlayerName => LocalPlayerSettings.PlayerName;

        public override void Spawned()
        {
            // With no saved name nothing is set, leaving GetOrGeneratePlayerName to produce a
            // default later.
            if(LocalPlayerName.IsNotNullOrEmpty())
                SetPlayerName(Runner.LocalPlayer, LocalPlayerName);
        }
        
        public string GetOrGeneratePlayerName(PlayerRef playerRef)
        {
            var playerName = GetPlayerName(playerRef.PlayerId);
            if (string.IsNullOrEmpty(playerName))
            {
                // The number is the current entry count: with 3 names stored the default is
                // "Player 3".
                playerName = $"Player {PlayerIdToName.Count}";
                if(Runner.IsServer)
                    PlayerIdToName.Set(playerRef.PlayerId, playerName);
            }

            return playerName;
        }

        public void SetPlayerName(PlayerActor player, string playerName)
        {
            SetPlayerName(player.Object.InputAuthority, playerName);
        }
        
        
        public void SetPlayerName(PlayerRef playerRef, string playerName)
        {
            // A client returns here when naming anyone but itself.
            if(!Runner.IsServer && playerRef != Runner.LocalPlayer)
                return;
            
            var name = playerName.Trim();
            PlayerIdToName.Set(playerRef.PlayerId, name);
            OnPlayerNamesUpdated();
            // The RPC carries the untrimmed text and receivers trim it themselves, ending with the
            // same stored value.
            RPC_SetPlayerName(playerRef, playerName);
        }

        /// <summary>
        /// The other peers store the name too and rename their player objects; the sender already
        /// did both.
        /// </summary>
        [Rpc(RpcSources.All, RpcTargets.All, InvokeLocal = false)]
        private void RPC_SetPlayerName(PlayerRef playerRef, string playerName)
        {
            PlayerIdToName.Set(playerRef.PlayerId, playerName.Trim());
            OnPlayerNamesUpdated();
        }

        private void OnPlayerNamesUpdated()
        {
            foreach (var player in GameManager.Players.Players)
            {
                var name = GetPlayerName(player.Object.InputAuthority.PlayerId);
                // The prefix depends on whether this peer holds input authority over that player.
                player.name = player.Object.HasInputAuthority ? "[LocalPlayer] " + name : "[RemotePlayer] " + name;
                player.PlayerName.Set(name);
            }
        }

        public string GetPlayerName(int playerId)
        {
            // Returns null when the ID has no entry, which GetOrGeneratePlayerName treats as
            // missing.
            return PlayerIdToName.TryGet(playerId, out var playerName) ? (string)playerName : null;
        }
    }
}
