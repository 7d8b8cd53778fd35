using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Bralezo.Scripts;
using Bralezo.Scripts.Gameplay;
using Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>
    /// Boots the game as the host does and lays out what the game scene holds (Scenes/Game.json and its HUD,
    /// Scenes/Hud.json, a test's stand-in for the engine scene) when the runner loads it.
    /// </summary>
    internal static class GameScene
    {
        public const int GameSceneIndex = 1;

        /// <summary>
        /// The errors and exceptions the game logged since the boot.
        /// </summary>
        public static readonly List<string> Errors = new List<string>();

        /// <summary>
        /// A fresh process: no objects, no saved settings (kept when restarting), the persistent services booted
        /// from scene 0.
        /// </summary>
        public static void Boot(bool restart = false)
        {
            EngineLoop.Reset();
            if (!restart)
            {
                PlayerPrefs.Clear();
            }

            Errors.Clear();
            Application.logMessageReceived -= Record;
            Application.logMessageReceived += Record;
            GameHost.Boot();
            SceneManager.sceneLoaded += (scene, mode) =>
            {
                if (scene.buildIndex == GameSceneIndex)
                {
                    Object.Instantiate(Resources.Load<GameObject>(Path.Combine(AppContext.BaseDirectory, "Scenes", "Game")));
                    Object.Instantiate(Resources.Load<GameObject>(Path.Combine(AppContext.BaseDirectory, "Scenes", "Hud")));
                }
            };
            EngineLoop.RunFrames(2);
        }

        /// <summary>
        /// Boots, then starts a single-player game from the menu's call and runs frames until the run has started.
        /// </summary>
        public static void StartSinglePlayer(bool restart = false)
        {
            Boot(restart);
            BralezoLifeCycleManager.StartSinglePlayerGame(() => throw new InvalidOperationException("The single-player game did not start."));
            if (!EngineLoop.RunUntil(() => GameManager.IsGameBusy && GameManager.LocalPlayer != null, 600))
            {
                throw new InvalidOperationException("The run did not start.\n" + string.Join("\n", Errors));
            }
        }

        /// <summary>
        /// Fails with the distinct errors the game logged, if it logged any.
        /// </summary>
        public static void AssertNoErrors()
        {
            if (Errors.Count > 0)
            {
                throw new InvalidOperationException("The game logged errors:\n" + string.Join("\n", Errors.Distinct().Take(8)));
            }
        }

        private static void Record(string message, string stackTrace, LogType type)
        {
            if (type == LogType.Error || type == LogType.Exception)
            {
                Errors.Add(message + "\n" + stackTrace);
            }
        }
    }
}
