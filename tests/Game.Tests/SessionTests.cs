/*
 * Drives the booted game through its menu and network flows and asserts what each one leads to:
 * single-player and hosted runs, joining by room code, failed joins, leaving, a host shutting
 * down, the loading screen, the menu's link, quit and version widgets, and panel navigation. Each
 * test starts with GameScene.Boot or StartSinglePlayer. It then advances the engine with
 * GameScene.RunUntil or EngineLoop frames until a condition holds, because popups, scene loads and
 * network starts finish over several frames. WaitForPopup is the shared helper that waits for an
 * open popup of a given type and returns it. Handlers added to static events and entries added to
 * static NetworkRunner lists are removed in finally blocks, so the next test starts with them
 * empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bralezo.Scripts;
using Bralezo.Scripts.GameSettings;
using Bralezo.Scripts.Gameplay;
using Bralezo.Scripts.Gameplay.Characters.Skull;
using Bralezo.Scripts.Menus.MainMenu;
using Bralezo.Scripts.Menus.Popups;
using Bralezo.Scripts.Menus.Popups.Implementations;
using Bralezo.Scripts.SceneManagement.LoadingScreen;
using FMODUnity;
using Fusion;
using GodspearP.UIElements;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;
using Assert = Xunit.Assert;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>
    /// Boot, sessions and the main menu (areas A and B).
    /// </summary>
    public class SessionTests
    {
        [Fact]
        public void Single_player_button_asks_then_starts_a_single_player_run()
        {
            GameScene.Boot();
            // Read before the click so the saved count can be checked to rise by exactly one: 4
            // here means 5 stored under the build's prefix plus "_RunCount".
            int runsBefore = LocalGameSettings.ActiveRunData.RunCount.Value;
            GameScene.Click("SinglePlayer");
            Assert.Equal("Start Single Player Game", GameScene.Text(WaitForPopup<ConfirmationPopup>(), "Title"));

            GameScene.Click("YesButton");
            // IsGameBusy turning true shows that the confirmation led to a running game; the
            // asserts below need the runner and the local player to exist.
            GameScene.RunUntil(() => GameManager.IsGameBusy, "the run started");

            Assert.Equal(GameMode.Single, GameManager.Runner.GameMode);
            Assert.True(GameManager.LocalPlayer.HasInputAuthority);
            Assert.True(GameManager.Settings.SharedGameValues.SinglePlayerMode.Value);
            // The runner's tick length must equal the engine's fixed time step.
            Assert.Equal(GameManager.Runner.DeltaTime, Time.fixedDeltaTime);
            Assert.Equal(runsBefore + 1, PlayerPrefs.GetInt(BuildSettings.Current.PlayerPrefsPrefix + "_RunCount"));
            // The search includes inactive objects because the table is expected to be inactive,
            // and the default search skips those.
            Assert.False(Object.FindAnyObjectByType<ResurrectionTable>(FindObjectsInactive.Include).gameObject.activeSelf);
            // Item ids are sorted by ordinal comparison so spawn order does not matter; ordinal
            // order puts the upper-case "Mop" ahead of the lower-case ids.
            Assert.Equal(new[] { "Mop", "airhorn", "cleaver", "donut", "guide-book", "knife" },
                Object.FindObjectsByType<Bralezo.Scripts.Gameplay.Inventory.Item>().Select(item => item.Data.UniqueId).OrderBy(id => id, StringComparer.Ordinal));
            // The intro popup is checked only after the game state reaches ritual selection.
            GameScene.RunUntil(() => GameManager.Instance.GameStateManager.CurrentGameState.Value == GameStateManager.GameState.RitualSelection,
                "the players are asked to select a ritual");
            Assert.NotNull(WaitForPopup<IntroPopup>());
        }

        [Fact]
        public void Loading_screen_covers_a_scene_load_with_a_tip_and_closes_after_it()
        {
            GameScene.Boot();
            // Kept to prove the reload replaced the menu: a destroyed Unity object compares equal
            // to null, which the check after the screen closes relies on.
            GameObject oldMenu = GameObject.Find("MainMenu");
            BralezoLifeCycleManager.LoadScene(SceneName.Menu);
            var loadingScreen = Object.FindAnyObjectByType<LoadingScreenPanel>(FindObjectsInactive.Include);

            GameScene.RunUntil(() => loadingScreen.IsOpen, "the loading screen opened");
            // The tip text must be one of these two strings while the screen covers the load.
            Assert.Contains(loadingScreen.transform.Find("Tip").GetComponent<TMP_Text>().text, new[] { "Loading...", "Almost there..." });
            GameScene.RunUntil(() => !loadingScreen.IsOpen, "the loading screen closed");
            Assert.True(oldMenu == null);
            Assert.NotNull(GameObject.Find("MainMenu"));
        }

        [Fact]
        public void Host_button_hosts_under_a_new_room_code_when_the_drawn_one_is_taken()
        {
            // The same random sequence draws the same first code: host once to see it, then again with it taken.
            string taken = HostFromTheMenu();
            // Marks the first drawn code as in use, so the second host draws that same code, finds
            // it taken and has to draw another.
            NetworkRunner.HostedElsewhere.Add(taken);
            try
            {
                HostFromTheMenu();
            }
            finally
            {
                // Cleared even if hosting throws, so no later test sees the code as taken.
                NetworkRunner.HostedElsewhere.Clear();
            }

            Assert.Equal(GameMode.Host, GameManager.Runner.GameMode);
            Assert.Matches("^[A-HJ-NP-Z2-9]{6}$", GameManager.Runner.SessionInfo.Name);
            Assert.NotEqual(taken, GameManager.Runner.SessionInfo.Name);
        }

        /// <summary>
        /// Boots fresh and seeds Unity's random generator with 11 before clicking Host, so every
        /// call draws the same first room code; returns the session name the runner ended up with.
        /// </summary>
        private static string HostFromTheMenu()
        {
            GameScene.Boot();
            UnityEngine.Random.InitState(11);
            GameScene.Click("Host");
            WaitForPopup<ConfirmationPopup>();
            GameScene.Click("YesButton");
            GameScene.RunUntil(() => GameManager.IsGameBusy, "the run started");
            return GameManager.Runner.SessionInfo.Name;
        }

        [Fact]
        public void Join_by_code_enters_a_hosted_session_as_a_client_with_its_own_player()
        {
            GameScene.Boot();
            NetworkRunner host = GameScene.HostElsewhere("ABC234");
            bool joined = false;
            // Kept in a variable so the same delegate is removed in finally; a second, identical
            // lambda would not unsubscribe this one.
            Action onJoined = () => joined = true;
            BralezoLifeCycleManager.NewGameJoined += onJoined;
            try
            {
                BralezoLifeCycleManager.JoinGame("ABC234", "eu");
                GameScene.RunUntil(() => joined, "the client joined");
            }
            finally
            {
                BralezoLifeCycleManager.NewGameJoined -= onJoined;
            }

            // After the join, the lifecycle manager's runner is the client's; the host's runner
            // from HostElsewhere stays a separate object.
            NetworkRunner client = BralezoLifeCycleManager.Runner;
            Assert.Equal(GameMode.Client, client.GameMode);
            Assert.NotEqual(host.LocalPlayer, client.LocalPlayer);
            NetworkObject clientPlayer = client.GetPlayerObject(client.LocalPlayer);
            Assert.True(clientPlayer.HasInputAuthority);
            // The client holds both input and state authority over its own player object, and that
            // object is GameManager.LocalPlayer.
            Assert.True(clientPlayer.HasStateAuthority);
            Assert.Same(clientPlayer.gameObject, GameManager.LocalPlayer.gameObject);
            Assert.NotNull(WaitForPopup<IntroPopup>());

            // The keys drive the game's own player, not the host's.
            GameScene.SkipIntro();
            Transform hostPlayer = host.GetPlayerObject(host.LocalPlayer).transform;
            Vector3 hostStart = hostPlayer.position, clientStart = clientPlayer.transform.position;
            // W is held for 30 frames; the client's player must move more than half a unit while
            // the host's player stays exactly where it was.
            InputSystem.Press("<Keyboard>/w");
            EngineLoop.RunFrames(30);
            InputSystem.Release("<Keyboard>/w");
            Assert.True(Vector3.Distance(clientStart, clientPlayer.transform.position) > 0.5f);
            Assert.Equal(hostStart, hostPlayer.position);
            GameScene.AssertNoErrors();
        }

        [Fact]
        public void Join_panel_sends_the_upper_cased_code_and_the_nearest_region()
        {
            // Two regions with values 90 and 30; the dropdown is expected to preselect "eu", the
            // one with 30. The list is filled before Boot and cleared right after, so it affects
            // only this boot.
            NetworkRunner.AvailableRegions.AddRange(new[] { new RegionInfo("us", 90), new RegionInfo("eu", 30) });
            try
            {
                GameScene.Boot();
            }
            finally
            {
                NetworkRunner.AvailableRegions.Clear();
            }

            GameScene.HostElsewhere("XYZ789", false);
            GameScene.Click("Join");
            var regions = Object.FindAnyObjectByType<TMP_Dropdown>();
            Assert.Equal("eu", regions.options[regions.value].text);
            // Typed in lower case; the session name asserted below is the upper-cased "XYZ789".
            GameObject.Find("Code").GetComponent<TMP_InputField>().text = "xyz789";
            GameScene.Click("JoinPanel/Play");
            GameScene.RunUntil(() => BralezoLifeCycleManager.Runner.IsRunning, "the client joined");

            Assert.Equal(GameMode.Client, BralezoLifeCycleManager.Runner.GameMode);
            Assert.Equal("XYZ789", BralezoLifeCycleManager.Runner.SessionInfo.Name);
        }

        [Fact]
        public void Join_with_no_such_session_shows_could_not_connect_with_the_reason()
        {
            GameScene.Boot();
            bool failed = false;
            // The third argument is a failure callback; it must have run by the time the popup is
            // open.
            BralezoLifeCycleManager.JoinGame("NOSUCH", "eu", () => failed = true);
            TextPopup popup = WaitForPopup<TextPopup>();

            Assert.True(failed);
            Assert.Equal("Could not connect", GameScene.Text(popup, "Title"));
            // Only the start of the message is fixed; the text after "Can only connect to: " is
            // not checked.
            Assert.StartsWith("No game with that room code was found.\n<sub>Can only connect to: ", GameScene.Text(popup, "Message"));
            // A failed join must also close the loading screen and not leave it covering the menu.
            GameScene.RunUntil(() => !Object.FindAnyObjectByType<LoadingScreenPanel>(FindObjectsInactive.Include).IsOpen, "the loading screen closed");
        }

        [Fact]
        public void Leave_button_ends_the_run_and_returns_to_the_menu()
        {
            GameScene.StartSinglePlayer();
            NetworkRunner runner = GameManager.Runner;
            bool left = false;
            Action onLeft = () => left = true;
            BralezoLifeCycleManager.GameLeft += onLeft;
            try
            {
                GameScene.Click("LeaveGame");
                GameScene.RunUntil(() => left, "the game was left");
            }
            finally
            {
                BralezoLifeCycleManager.GameLeft -= onLeft;
            }

            Assert.False(GameManager.ActiveRunData.IsBusy);
            // The runner counts as gone if it was destroyed, which Unity compares equal to null,
            // or if it is shut down.
            Assert.True(runner == null || runner.IsShutdown);
            // Leaving must end in build index 0, the scene where MainMenu is found next.
            Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);
            Assert.NotNull(GameObject.Find("MainMenu"));
            GameScene.AssertNoErrors();
        }

        [Fact]
        public void A_host_that_ends_the_session_sends_its_client_back_to_the_menu_with_the_reason()
        {
            GameScene.Boot();
            NetworkRunner host = GameScene.HostElsewhere("HST234");
            BralezoLifeCycleManager.JoinGame("HST234", "eu");
            GameScene.SkipIntro();

            // Shutting down the host's runner must push the client back to the menu with a popup
            // that gives the reason.
            host.Shutdown();
            TextPopup popup = WaitForPopup<TextPopup>();

            Assert.Equal("Disconnected", GameScene.Text(popup, "Title"));
            Assert.Equal("The host closed the session.", GameScene.Text(popup, "Message"));
            Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);
        }

        [Fact]
        public void Quit_version_label_and_link_buttons()
        {
            GameScene.Boot();
            var log = new List<string>();
            // Records every log message while the buttons are clicked; the link button is checked
            // through the "Open URL: " message it logs.
            Application.LogCallback record = (message, stackTrace, type) => log.Add(message);
            Application.logMessageReceived += record;
            try
            {
                GameScene.Click("Discord");
                GameScene.Click("Quit");
            }
            finally
            {
                Application.logMessageReceived -= record;
            }

            Assert.Contains("Open URL: https://example.invalid/community", log);
            Assert.True(EngineLoop.QuitRequested);
            // The version label is the build label followed by a fixed version number.
            Assert.Equal(BuildSettings.Current.BuildLabel + " 0.1.0", GameObject.Find("Version").GetComponent<TMP_Text>().text);
        }

        [Fact]
        public void Menu_panels_stack_select_cancel_back_and_play_their_sounds()
        {
            GameScene.Boot();
            var mainMenu = GameObject.Find("MainMenu").GetComponent<BaseUIPanel>();
            var singlePlayer = GameObject.Find("SinglePlayer");
            Assert.True(mainMenu.IsOpen);
            Assert.Same(singlePlayer, EventSystem.current.currentSelectedGameObject);
            // The selected button's sound emitter is already playing when the menu opens.
            Assert.True(singlePlayer.GetComponent<StudioEventEmitter>().IsPlaying());

            GameScene.Click("Join");
            var joinPanel = GameObject.Find("JoinPanel").GetComponent<BaseUIPanel>();
            Assert.True(joinPanel.IsOpen);
            Assert.False(mainMenu.IsOpen);

            // A cancel event on the join panel closes it and reopens the main menu beneath it.
            ExecuteEvents.Execute(joinPanel.gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.cancelHandler);
            Assert.False(joinPanel.IsOpen);
            Assert.True(mainMenu.IsOpen);

            // A cancel on the room-code field ends typing; with a gamepad, choosing the field starts none, so a cancel goes back.
            GameScene.Click("Join");
            var code = GameObject.Find("Code");
            EventSystem.current.SetSelectedGameObject(code);
            EngineLoop.RunFrame();
            ExecuteEvents.Execute(code, new BaseEventData(EventSystem.current), ExecuteEvents.cancelHandler);
            Assert.True(joinPanel.IsOpen);
            // A gamepad press makes the gamepad the last used device, so the next selection of the
            // field starts no typing.
            InputSystem.PressAndRelease("<Gamepad>/buttonSouth");
            // Deselecting first makes the following selection of the field a new one.
            EventSystem.current.SetSelectedGameObject(null);
            EventSystem.current.SetSelectedGameObject(code);
            EngineLoop.RunFrame();
            ExecuteEvents.Execute(code, new BaseEventData(EventSystem.current), ExecuteEvents.cancelHandler);
            Assert.False(joinPanel.IsOpen);
            Assert.True(mainMenu.IsOpen);

            // A submit event on the single-player button opens the same confirmation popup as a
            // click.
            ExecuteEvents.Execute(singlePlayer, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
            Assert.NotNull(WaitForPopup<ConfirmationPopup>());

            // The menu music plays on across scene loads; the reloaded menu's copy gives way to it.
            var music = Object.FindAnyObjectByType<PersistentMusic>();
            BralezoLifeCycleManager.LoadScene(SceneName.Menu);
            // Waits for a MainMenu that differs from the old one; the old object alone would
            // satisfy a null check until it is destroyed.
            GameScene.RunUntil(() => GameObject.Find("MainMenu") != mainMenu.gameObject && GameObject.Find("MainMenu") != null, "the menu loaded again");
            // Single fails on zero or several matches, so exactly one music object remains, and it
            // is the one found before the reload.
            Assert.Same(music, Object.FindObjectsByType<PersistentMusic>().Single());
        }

        /// <summary>
        /// Returns the first open popup of type T among active objects, or null when none is open.
        /// </summary>
        private static T OpenPopup<T>() where T : BasePopup =>
            Object.FindObjectsByType<T>().FirstOrDefault(popup => popup.IsOpen);

        private static T WaitForPopup<T>() where T : BasePopup
        {
            // RunUntil returns no value, so the popup is looked up again once the wait succeeds.
            GameScene.RunUntil(() => OpenPopup<T>() != null, $"a {typeof(T).Name} opened");
            return OpenPopup<T>();
        }
    }
}
