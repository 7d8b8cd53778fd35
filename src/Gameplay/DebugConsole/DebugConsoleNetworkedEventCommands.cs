/*
 * Adds a console command that finds a networked event config by asset name, key or unique id, then
 * asks the scene's GameTesterIntegration to send it by its resource id. The command does nothing
 * when commands cannot be sent. It logs a warning and stops when no config matches or when no
 * GameTesterIntegration exists.
 */
using System.Linq;
using Bralezo.Scripts.EditorTools;
using Bralezo.Scripts.Utils;
using QFSW.QC;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.DebugConsole
{
    public class DebugConsoleNetworkedEventCommands : DebugConsoleCommandSender<DebugConsoleNetworkedEventCommands>
    {
        [Command("networkedevent", "Triggers a NetworkedEventConfig by asset name or key.")]
        public static void SendNetworkedEvent([NetworkedEventNameSuggestor] string eventName)
        {
            if (!CanSendCommands)
            {
                return;
            }
            
            var eventConfig = ResolveNetworkedEventConfig(eventName);
            if (eventConfig == null)
            {
                UnityEngine.Debug.LogWarning($"Networked event '{eventName}' was not found.");
                return;
            }
            
            var gameTester = FindAnyObjectByType<GameTesterIntegration>();
            if (gameTester == null)
            {
                UnityEngine.Debug.LogWarning("Unable to send networked event because no GameTesterIntegration exists in the scene.");
                return;
            }
            
            var eventId = SingletonMonoBehaviour<GameManager>.Instance.ResourceBank.GetNetworkResourceId(eventConfig);
            gameTester.RPC_SendNetworkedEvent(eventId);
        }

        private static NetworkedEventConfig ResolveNetworkedEventConfig(string eventName)
        {
            // Blank input, or a missing GameManager or resource bank, yields null, which the
            // caller reports as not found.
            if (string.IsNullOrWhiteSpace(eventName) || SingletonMonoBehaviour<GameManager>.Instance?.ResourceBank == null)
            {
                return null;
            }

            // Matching ignores case, so "Storm" and "storm" resolve alike; the first config in the
            // bank's order whose name, Key or UniqueId matches is returned.
            return SingletonMonoBehaviour<GameManager>.Instance.ResourceBank.GetAllResources<NetworkedEventConfig>()
                .FirstOrDefault(eventConfig => string.Equals(eventConfig.name, eventName, System.StringComparison.OrdinalIgnoreCase) ||
                                               string.Equals(eventConfig.Key, eventName, System.StringComparison.OrdinalIgnoreCase) ||
                                               string.Equals(eventConfig.UniqueId, eventName, System.StringComparison.OrdinalIgnoreCase));
        }
    }
}
