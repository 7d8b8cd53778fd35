/*
 * Boots the game as the host does in a fresh engine world with no saved settings, feeds its
 * console two typed lines, then checks that the persistent services were created and that the
 * unknown command was the only error or exception logged. The log handler records every message
 * with its type while the boot and console run.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Bralezo.Scripts;
using Bralezo.Scripts.Menus.Popups;
using Bralezo.Scripts.SceneManagement.LoadingScreen;
using Fusion;
using GodspearP.SceneTransitions;
using Host;
using UnityEngine;
using Xunit;
using Assert = Xunit.Assert;
using Object = UnityEngine.Object;

// The engine stand-in is one process-wide world, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    public class BootTests
    {
        [Fact]
        public void Host_boots_the_persistent_services_and_passes_typed_lines_to_the_console()
        {
            EngineLoop.Reset();
            PlayerPrefs.Clear();
            var log = new List<(string Message, LogType Type)>();
            Application.LogCallback record = (message, stackTrace, type) => log.Add((message, type));
            // The handler is removed in the finally block so that a failing boot does not leave it
            // attached to the process-wide log event for later tests.
            Application.logMessageReceived += record;
            try
            {
                GameHost.Boot();
                GameHost.Run(new StringReader("ui\nnosuchcommand\n"));
            }
            finally
            {
                Application.logMessageReceived -= record;
            }

            Assert.NotNull(Object.FindAnyObjectByType<BralezoLifeCycleManager>());
            Assert.NotNull(Object.FindAnyObjectByType<NetworkRunner>().GetComponent<NetworkEvents>());
            // Cast<Transform> enumerates only direct children, so the manager must hold exactly
            // Pentagram and then Fade, in that order.
            Assert.Equal(new[] { "Pentagram", "Fade" }, Object.FindAnyObjectByType<TransitionManager>().transform.Cast<Transform>().Select(t => t.name));
            // Passing true counts inactive popups too, so every prefab listed in
            // PopupData.PopupPrefabs must have been created once.
            Assert.Equal(PopupData.PopupPrefabs.Count(), Object.FindAnyObjectByType<PopupManager>().GetComponentsInChildren<BasePopup>(true).Length);
            // The loading screen panel may be inactive here, so the search includes inactive
            // objects.
            Assert.NotNull(Object.FindAnyObjectByType<LoadingScreenPanel>(FindObjectsInactive.Include));

            Assert.Contains(log, entry => entry.Message.StartsWith("All UI hidden"));
            Assert.Equal(new[] { "No command found with the name 'nosuchcommand'." },
                log.Where(entry => entry.Type == LogType.Error || entry.Type == LogType.Exception).Select(entry => entry.Message));
        }
    }
}
