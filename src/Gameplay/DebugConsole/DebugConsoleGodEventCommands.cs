/*
 * Console commands that drive god events for testing. eventstart finds a configuration by name or
 * unique id and picks a random god when none is given. It then turns the configuration into its
 * network resource id and asks the scene's GameTesterIntegration to launch it over RPC. The
 * cancel, fail and finish commands send that same integration a state transition for one god. The
 * meteor command goes through the singleton Instance to an RPC that the state authority runs at
 * the sender's position. Each command returns early when CanSendCommands is false.
 */
using System;
using System.Linq;
using Fusion;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.EditorTools;
using Bralezo.Scripts.Gameplay.Rituals.GodEvents;
using Bralezo.Scripts.Rituals.GodEvents.Meteors;
using Bralezo.Scripts.Utils;
using QFSW.QC;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Bralezo.Scripts.Gameplay.DebugConsole
{
    public partial class DebugConsoleGodEventCommands : DebugConsoleCommandSender<DebugConsoleGodEventCommands>
    {
        [Command("eventstart"), DisableInRelease]
        public static void LaunchGodEvent([GodEventNameSuggestor] string eventName, Gods god = Gods.None)
        {
            if (!CanSendCommands) return;
            // Null covers a blank name, a missing ResourceBank and an unknown name, so all three
            // end in the warning below.
            GodEventConfiguration eventConfig = ResolveGodEventConfig(eventName);
            if (eventConfig == null)
            {
                Debug.LogWarning("God event '" + eventName + "' was not found.");
                return;
            }

            // Gods.None is the parameter default, so leaving out the god argument picks a random
            // one.
            if (god == Gods.None) god = GetRandomGod();
            GameTesterIntegration integration = UnityEngine.Object.FindAnyObjectByType<GameTesterIntegration>();
            if (integration == null)
            {
                Debug.LogWarning("Unable to launch god event because no GameTesterIntegration exists in the scene.");
                return;
            }

            // The configuration crosses the network as a ushort id from the ResourceBank rather
            // than as an object reference, so the receiver must hold the same bank.
            ushort eventId =
                SingletonMonoBehaviour<GameManager>.Instance.ResourceBank.GetNetworkResourceId(eventConfig);
            integration.RPC_LaunchGodEvent(god, eventId);
        }

        [Command("eventcancel"), DisableInRelease]
        public static void CancelGodEvent(Gods god)
        {
            if (!CanSendCommands) return;
            GameTesterIntegration integration = UnityEngine.Object.FindAnyObjectByType<GameTesterIntegration>();
            if (integration == null)
            {
                Debug.LogWarning("Unable to cancel god event because no GameTesterIntegration exists in the scene.");
                return;
            }

            integration.RPC_TransitionGodEvent(god, RuntimeGodEventState.Cancelled);
        }

        [Command("eventfail"), DisableInRelease]
        public static void FailGodEvent(Gods god)
        {
            if (!CanSendCommands) return;
            GameTesterIntegration integration = UnityEngine.Object.FindAnyObjectByType<GameTesterIntegration>();
            if (integration == null)
            {
                Debug.LogWarning("Unable to fail god event because no GameTesterIntegration exists in the scene.");
                return;
            }

            integration.RPC_TransitionGodEvent(god, RuntimeGodEventState.Failed);
        }

        [Command("eventfinish"), DisableInRelease]
        public static void FinishGodEvent(Gods god)
        {
            if (!CanSendCommands) return;
            GameTesterIntegration integration = UnityEngine.Object.FindAnyObjectByType<GameTesterIntegration>();
            if (integration == null)
            {
                Debug.LogWarning("Unable to finish god event because no GameTesterIntegration exists in the scene.");
                return;
            }

            integration.RPC_TransitionGodEvent(god, RuntimeGodEventState.Succeeded);
        }

        [Command("meteor"), DisableInRelease]
        public static void SpawnMeteor()
        {
            if (!CanSendCommands) return;
            // If no Instance exists, the null-conditional turns the command into a no-op.
            Instance?.RPC_SpawnMeteor();
        }

        /// <summary>
        /// The state authority drops a debug meteor where the player who sent the command stands.
        /// </summary>
        [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
        private void RPC_SpawnMeteor(RpcInfo info = default)
        {
            MeteorGodEventHandler meteors = FindAnyObjectByType<MeteorGodEventHandler>();
            // info.Source is the player who called the RPC; Fusion fills it in, so the default
            // value is never what the method reads.
            PlayerActor sender = GameManager.Players.GetPlayer(info.Source);
            if (meteors == null || sender == null)
            {
                Debug.LogWarning("Unable to spawn a meteor without a MeteorGodEventHandler and the sending player.");
                return;
            }

            meteors.SpawnDebugMetior(sender.transform.position);
        }

        private static GodEventConfiguration ResolveGodEventConfig(string eventName)
        {
            if (string.IsNullOrWhiteSpace(eventName) ||
                SingletonMonoBehaviour<GameManager>.Instance?.ResourceBank == null)
                return null;
            // Matches either the asset name or UniqueId, ignoring case, and the first match wins;
            // typing "myevent" finds an asset named "MyEvent".
            return SingletonMonoBehaviour<GameManager>.Instance.ResourceBank.GetAllResources<GodEventConfiguration>()
                .FirstOrDefault(eventConfig =>
                    string.Equals(eventConfig.name, eventName, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(eventConfig.UniqueId, eventName, StringComparison.OrdinalIgnoreCase));
        }

        private static Gods GetRandomGod()
        {
            // None is excluded so the random pick is always a real god; Random.Range with ints
            // excludes the maximum, so with four gods the index is 0 to 3.
            var godValues = Enum.GetValues(typeof(Gods)).Cast<Gods>().Where(value => value != Gods.None).ToList();
            return godValues[UnityEngine.Random.Range(0, godValues.Count)];
        }
    }
}
