using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Bralezo.Scripts;
using Bralezo.Scripts.Gameplay;
using Bralezo.Scripts.Menus.Popups.Implementations;
using Fusion;
using Host;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>
    /// Boots the game as the host does and lays out what the menu and game scenes hold (Scenes/Menu.json, and
    /// Scenes/Game.json with its HUD, Scenes/Hud.json: the tests' stand-ins for the engine scenes) when they open.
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
        /// from scene 0. The game scene holds the given layouts besides Game and Hud.
        /// </summary>
        public static void Boot(bool restart = false, params string[] gameLayouts)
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
            LayOut("Menu");
            SceneManager.sceneLoaded += (scene, mode) =>
            {
                if (scene.buildIndex == GameSceneIndex)
                {
                    foreach (string layout in new[] { "Game", "Hud" }.Concat(gameLayouts))
                    {
                        LayOut(layout);
                    }
                }
                else
                {
                    LayOut("Menu");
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
            PlaySinglePlayer();
        }

        /// <summary>
        /// Starts a single-player game from the menu's call and runs frames until the run has started.
        /// </summary>
        public static void PlaySinglePlayer()
        {
            BralezoLifeCycleManager.StartSinglePlayerGame(() => throw new InvalidOperationException("The single-player game did not start."));
            RunUntil(() => GameManager.IsGameBusy && GameManager.LocalPlayer != null, "the run started");
        }

        /// <summary>
        /// Another player hosts a game in this process, in the game scene or (without it) in the open scene, on a
        /// runner that stands for another machine (it takes none of this machine's input). The game's own runner is
        /// kept across the host's scene load, as it would be on another machine, so the game does not take the host's
        /// runner for its own.
        /// </summary>
        public static NetworkRunner HostElsewhere(string session, bool inGameScene = true)
        {
            Object.DontDestroyOnLoad(BralezoLifeCycleManager.Runner.gameObject);
            var runner = Object.Instantiate(Resources.Load<GameObject>("NetworkRunner")).GetComponent<NetworkRunner>();
            runner.OnAnotherMachine = true;
            runner.StartGame(new StartGameArgs { GameMode = GameMode.Host, SessionName = session, Scene = inGameScene ? SceneRef.FromIndex(GameSceneIndex) : default });
            RunUntil(() => runner.IsRunning && runner.ActivePlayers.Any() && (!inGameScene || runner.GetPlayerObject(runner.LocalPlayer) != null), "the host started");
            return runner;
        }

        /// <summary>
        /// The game joins that session by its code, as a client, and waits until its player is in and its run started.
        /// </summary>
        public static void JoinAsClient(string session)
        {
            int players = GameManager.Players.PlayerCount;
            BralezoLifeCycleManager.JoinGame(session, "eu");
            RunUntil(() => GameManager.Players.PlayerCount == players + 1 && GameManager.IsGameBusy, "the client joined");
        }

        /// <summary>
        /// Waits for the intro postcard, which holds the character controls while open, and skips it as the player does.
        /// </summary>
        public static void SkipIntro()
        {
            RunUntil(() => Object.FindAnyObjectByType<IntroPopup>()?.IsOpen == true, "the intro opened");
            Click(Object.FindAnyObjectByType<IntroPopup>().transform.Find("SkipButton").gameObject);
        }

        /// <summary>
        /// Holds the key for a few frames, as a player's press lasts, then lets it go.
        /// </summary>
        public static void Tap(string key)
        {
            InputSystem.Press(key);
            EngineLoop.RunFrames(5);
            InputSystem.Release(key);
            EngineLoop.RunFrames(5);
        }

        /// <summary>
        /// Runs frames until the condition holds; fails with the logged errors if it does not within the frames.
        /// </summary>
        public static void RunUntil(Func<bool> condition, string what, int frames = 600)
        {
            if (!EngineLoop.RunUntil(condition, frames))
            {
                throw new InvalidOperationException($"Not reached: {what}.\n" + string.Join("\n", Errors.Distinct().Take(8)));
            }
        }

        /// <summary>
        /// Clicks the active object of that name (or path from a root object, "JoinPanel/Play") as the pointer
        /// does, through the event system, and runs a frame.
        /// </summary>
        public static void Click(string name) =>
            Click(GameObject.Find(name) ?? throw new InvalidOperationException($"No active object '{name}' to click."));

        public static void Click(GameObject target)
        {
            ExecuteEvents.Execute(target, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
            EngineLoop.RunFrame();
        }

        /// <summary>
        /// An object of the open scene by its path from one of the scene's roots ("Root/Child"), active or not below
        /// the root.
        /// </summary>
        public static GameObject Find(string path) =>
            path.Contains('/') ? GameObject.Find(path.Split('/')[0]).transform.Find(path.Substring(path.IndexOf('/') + 1)).gameObject : GameObject.Find(path);

        /// <summary>
        /// The text shown by the object at that path below the root.
        /// </summary>
        public static string Text(Component root, string path) => root.transform.Find(path).GetComponent<TMPro.TMP_Text>().text;

        /// <summary>
        /// A layout of Scenes/ (prefab format), as loaded, not yet in a scene.
        /// </summary>
        public static GameObject Layout(string name) => Resources.Load<GameObject>(Path.Combine(AppContext.BaseDirectory, "Scenes", name));

        /// <summary>
        /// Puts what the layout holds into the open scene: the children of an inactive container become the scene's
        /// root objects (null is returned), an active one stays one root object, named after the layout.
        /// </summary>
        public static GameObject LayOut(string name)
        {
            GameObject layout = Object.Instantiate(Layout(name));
            if (!layout.activeSelf)
            {
                EngineLoop.OpenAsScene(layout);
                return null;
            }

            layout.name = name;
            return layout;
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
