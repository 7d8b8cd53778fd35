/*
 * Console commands that move one player or all players to scene objects tagged SpawnPoint, with
 * autocomplete for the location names. Both the suggestions and the lookup strip "SpawnPoint "
 * from the object name, so the two must stay in step. The move itself is sent as an RPC on the
 * scene's GameTesterIntegration.
 */
using System.Linq;
using Fusion;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.EditorTools;
using Bralezo.Scripts.Utils;
using QFSW.QC;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.DebugConsole
{
    public class TeleportLocationSuggestorTag : IQcSuggestorTag
    {
    }

    public sealed class TeleportLocationSuggestorAttribute : SuggestorTagAttribute
    {
        private readonly IQcSuggestorTag[] _tags = new IQcSuggestorTag[]
        {
            new TeleportLocationSuggestorTag(),
        };

        public override IQcSuggestorTag[] GetSuggestorTags()
        {
            return _tags;
        }
    }

    public class TeleportLocationSuggestor : BasicCachedQcSuggestor<string>
    {
        protected override bool CanProvideSuggestions(SuggestionContext context, SuggestorOptions options)
        {
            return context.HasTag<TeleportLocationSuggestorTag>();
        }
        protected override IQcSuggestion ItemToSuggestion(string item)
        {
            return new RawSuggestion(item, false);
        }
        protected override System.Collections.Generic.IEnumerable<string> GetItems(SuggestionContext context, SuggestorOptions options)
        {
            var spawnPoints = Object.FindObjectsByType<GameObject>(FindObjectsInactive.Include)
                .Where(go => go.CompareTag("SpawnPoint"))
                .OrderBy(go => go.name);
            // An object named "SpawnPoint Lobby" is offered as "Lobby"; inactive objects are
            // included, and results are sorted by full object name.
            return spawnPoints.Select(go => go.name.Replace("SpawnPoint ", ""));
        }
    }

    public class DebugConsoleTeleportCommands : MonoBehaviour
    {
        void Awake()
        {
            // Enables this component only when the current build settings turn the console on; the
            // command methods are static and do not read this flag.
            enabled = BuildSettings.Current.EnableQuantumConsole;
        }
        
        [Command("teleportself", "Teleports the player to a specified location")]
        public static void TeleportLocalPlayerToLocation([TeleportLocationSuggestor] string locationName)
        {
            TeleportPlayerToLocation(GameManager.LocalPlayer.Object.InputAuthority, locationName);
        }

        [Command("teleportall", "Teleports the player to a specified location")]
        public static void TeleportAllPlayersToLocation([TeleportLocationSuggestor] string locationName)
        {
            var players = GameManager.Players.Players;
            // Each player is addressed by the PlayerRef that holds input authority over its
            // network object.
            foreach (var player in players.Select(x => x.Object.InputAuthority))
            {
                TeleportPlayerToLocation(player, locationName);
            }
        }

        [Command("teleport", "Teleports the specified player to a specified location")]
        public static void TeleportPlayerToLocation(PlayerRef player, string locationName)
        {
            // Requires an exact, case-sensitive match on the stripped name; when nothing matches,
            // no teleport happens and no message is shown.
            var spawnPoint = FindObjectsByType<GameObject>(FindObjectsInactive.Include)
                .Where(go => go.CompareTag("SpawnPoint") && go.name.Replace("SpawnPoint ", "") == locationName)
                .FirstOrDefault();
            
            if (spawnPoint != null)
            {
                FindAnyObjectByType<GameTesterIntegration>().RPC_TeleportPlayer(player, spawnPoint.transform.position, spawnPoint.transform.rotation);
            }
        }
    }
}
