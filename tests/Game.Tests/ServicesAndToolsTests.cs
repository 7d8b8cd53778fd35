/*
 * Tests that boot a game scene through the GameScene helpers, step it frame by frame with
 * EngineLoop, and drive it through console commands, UI clicks, key presses and direct calls, then
 * assert on the resulting game, audio, analytics and network state. Most tests start through
 * StartWith, which boots the named layouts, writes the console and shortcut flags into
 * BuildSettings.Current, and only then starts single-player play, so the game starts with those
 * flags. The tests read shared static state, such as GameManager,
 * SteamMultiplayerService.Instance, GameScene.Errors and UAnalytics.SentEvents. Most results are
 * checked only after enough frames have run for them to take effect.
 */
using System.Collections.Generic;
using System.Linq;
using Bralezo.Scripts;
using Bralezo.Scripts.Audio;
using Bralezo.Scripts.Gameplay;
using Bralezo.Scripts.Gameplay.DebugConsole;
using Bralezo.Scripts.Gameplay.Health;
using Bralezo.Scripts.Gameplay.Inventory.ItemUsage.UseActionImplementations.MoneyThrow;
using Bralezo.Scripts.Gameplay.LocalPlayer;
using Bralezo.Scripts.SteamIntegration;
using Bralezo.Scripts.Utils;
using Bralezo.Scripts.Rituals.GodEvents.Meteors;
using Fusion;
using GodspearP.UIElements;
using QFSW.QC;
using TMPro;
using UnityEngine;
using Xunit;
using Assert = Xunit.Assert;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>
    /// Each test builds its own scene through GameScene and EngineLoop, and asserts on the
    /// singletons that scene creates.
    /// </summary>
    public class ServicesAndToolsTests
    {
        /// <summary>
        /// Starts a single-player game whose scene also holds the job's objects (Scenes/&lt;layout&gt;.json).
        /// </summary>
        private static void StartWith(string layout, bool console = true, bool shortcuts = false)
        {
            // The layout string may name several comma-separated layouts; "Events" becomes a
            // one-element array.
            GameScene.Boot(false, layout.Split(','));
            // The two flags below are private instance fields, so they can only be written through
            // reflection with these binding flags.
            const System.Reflection.BindingFlags field = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            // If a field name does not match, GetField returns null and SetValue throws a
            // NullReferenceException before play starts.
            typeof(BuildSettings).GetField("_enableQuantumConsole", field).SetValue(BuildSettings.Current, console);
            typeof(BuildSettings).GetField("_enableDeveloperShortcuts", field).SetValue(BuildSettings.Current, shortcuts);
            // Play starts only after both flags are written, so the session starts with the chosen
            // console and shortcut settings.
            GameScene.PlaySinglePlayer();
        }

        [Fact]
        public void Steam_calls_fail_through_the_guards_while_steam_is_not_initialised()
        {
            // No layout is booted here, only a plain single-player session, so every Steam call
            // meets the uninitialised service.
            GameScene.StartSinglePlayer();
            var failures = new List<string>();
            // Every message the service raises through Error is collected, so the asserts can
            // count them.
            SteamMultiplayerService.Instance.Error += failures.Add;

            SteamMultiplayerService.Instance.CreateLobby("ABCDEF", "eu", 4);
            GameScene.Find("Hud/PauseMenu/Main/Invite").GetComponent<ClickableElement>().Click();
            SteamMultiplayerService.Instance.LeaveLobby();
            EngineLoop.SendApplicationQuit();

            // Distinct folds the list, so this holds only if every message collected is this one
            // text.
            Assert.Equal(new[] { "Steam multiplayer isn't initialized." }, failures.Distinct());
            // Of the four calls above, exactly two raise the error.
            Assert.Equal(2, failures.Count);
            Assert.False(SteamMultiplayerService.Instance.HasLobby);
            // The scene logged no errors beyond these Steam messages.
            Assert.Equal(GameScene.Errors.Count, failures.Count);
            // The player id stays zero because no Steam identity was ever read.
            Assert.Equal(0UL, LocalPlayerSettings.PlayerId);
        }
    
        [Fact]
        public void A_published_networked_event_reaches_its_listeners_and_unlocks_its_key()
        {
            StartWith("Events");
            // The config asset is loaded by name from a Resources folder.
            var config = Resources.Load<NetworkedEventConfig>("ChooseYourRitualEvent");

            config.Publish();
            // Seventy frames give the published event time to reach every listener in the Events
            // layout.
            EngineLoop.RunFrames(70);

            // Both altar objects are switched on by their listeners, which is how the event's key
            // shows up in the scene.
            Assert.True(GameScene.Find("Events/Altar/Candle").activeSelf);
            Assert.True(GameScene.Find("Events/Altar/Bell").activeSelf);
        }
    
        [Fact]
        public void A_sound_behind_a_closed_door_is_muffled_until_it_opens_and_the_music_follows_the_players_room()
        {
            StartWith("Audio");
            var radio = GameScene.Find("Audio/Radio").GetComponent<BaseSoundEvent>();
            // A hundred and twenty frames let the occlusion of the closed door settle before the
            // volume is read.
            EngineLoop.RunFrames(120);
            radio.EventInstance.getVolume(out float closed);

            // An openness of 1 is the fully open door, so the asserts below compare the fully
            // closed and fully open cases.
            GameScene.Find("Audio/Door").GetComponent<AudioPortal>().SetOpenness(1f);
            EngineLoop.RunFrames(120);
            radio.EventInstance.getVolume(out float open);

            // With the door shut the radio sits at 0.05, compared to three decimal places. Once
            // the door is open it is back at full volume.
            Assert.Equal(0.05f, closed, 3);
            Assert.Equal(1f, open, 3);
            Assert.Equal("Restaurant", FMOD.Studio.System.GetLabel("Music_Type"));
            // Moving the player into the ritual room should switch the music label from Restaurant
            // to Ritual within five frames.
            GameManager.LocalPlayer.SetPosition(GameObject.Find("Rituals").transform.Find("RitualRoom").position);
            EngineLoop.RunFrames(5);
            Assert.Equal("Ritual", FMOD.Studio.System.GetLabel("Music_Type"));

            // A footstep (an animation event of the walk) takes the surface under the player.
            GameManager.LocalPlayer.SetPosition(new Vector3(0f, 0f, -30f));
            // Two frames let the player settle at the new spot, so the footstep reads the surface
            // below it.
            EngineLoop.RunFrames(2);
            var footsteps = GameManager.LocalPlayer.GetComponentInChildren<FootstepAudio>();
            footsteps.Play();
            footsteps.EventInstance.getParameterByName("FootstepType", out float surface);
            Assert.True(footsteps.IsPlaying());
            // The FMOD parameter holds the enum value cast to float, so Wood is compared by its
            // numeric value.
            Assert.Equal((float)Bralezo.Scripts.Environment.FmodSurfaceType.Wood, surface);
        }

        [Fact]
        public void A_god_voice_line_loads_its_clip_from_streaming_assets_and_plays_in_the_room()
        {
            StartWith("Audio");
            var god = GameScene.Find("Audio/God").GetComponent<GodVoiceLinePlayer>();

            // The player reports a voice line as soon as Play is called, before the clip has
            // loaded and the sound event starts.
            god.Play(Gods.GoldenFreye);
            Assert.True(god.IsVoiceLinePlaying);
            // Three frames give the clip time to load from streaming assets so the sound event can
            // start.
            EngineLoop.RunFrames(3);

            Assert.True(god.GetComponent<BaseSoundEvent>().IsPlaying());
            Assert.Equal("event:/GodVoiceLine", god.GetComponent<BaseSoundEvent>().EventReference.Path);
            god.StopVoiceLine();
            Assert.False(god.IsVoiceLinePlaying);
            // Any error text mentioning "voice", such as a failed clip load, fails the test.
            Assert.DoesNotContain(GameScene.Errors, error => error.Contains("voice"));
        }
    
        [Fact]
        public void A_god_voice_line_asked_for_just_before_the_god_is_switched_off_plays_once_it_is_back()
        {
            StartWith("Audio");
            var god = GameScene.Find("Audio/God").GetComponent<GodVoiceLinePlayer>();

            god.Play(Gods.GoldenFreye);
            // Switching the god off and on right after Play checks that the pending request
            // survives the disable and plays once the object is active again.
            god.gameObject.SetActive(false);
            god.gameObject.SetActive(true);
            EngineLoop.RunFrames(3);

            Assert.True(god.GetComponent<BaseSoundEvent>().IsPlaying());
        }
    
        [Fact]
        public void Run_start_and_leave_reach_the_analytics_service_with_the_run_count()
        {
            // SentEvents is a static list, so it is cleared first to keep events from other tests
            // out of the assert.
            GodspearP.UAnalytics.UAnalytics.SentEvents.Clear();
            StartWith("Analytics");
            GameScene.Find("Analytics/LeaveButton").GetComponent<ClickableElement>().Click();

            var sent = GodspearP.UAnalytics.UAnalytics.SentEvents;
            // Exactly two events, in this order: starting the run sends RunStarted, and the leave
            // button sends RunFinished.
            Assert.Equal(new[] { "RunStarted", "RunFinished" }, sent.Select(e => e.Name));
            // The pair's value is compared as a boxed object, so the run count must be cast to int
            // to equal the int stored in the parameters.
            Assert.All(sent, e => Assert.Contains(new KeyValuePair<string, object>("runCount", (int)GameManager.ActiveRunData.RunCount.Value), e.Parameters));
            // Leaving through the button records the run as Cancelled, and only the second event
            // carries it.
            Assert.Contains(new KeyValuePair<string, object>("finishReason", "Cancelled"), sent[1].Parameters);
            Assert.True(GodspearP.UServices.UServicesManager.IsSetUp);
        }
    
        [Fact]
        public void The_lut_demos_stand_down_without_their_render_feature_and_the_rotators_spin()
        {
            // Boot and LayOut without starting play load only the leftover objects, with no
            // session around them.
            GameScene.Boot();
            GameScene.LayOut("Leftovers");
            EngineLoop.RunFrames(100);

            // Every MonoBehaviour on Demos has disabled itself, since their render feature is
            // absent.
            Assert.All(GameScene.Find("Leftovers/Demos").GetComponents<MonoBehaviour>(), demo => Assert.False(demo.enabled));
            // The expected angle is frames times deltaTime times 15 degrees per second; with a
            // deltaTime of 0.02 that is 100 × 0.02 × 15 = 30 degrees. This assumes an even
            // deltaTime over the 100 frames.
            float turned = 100 * Time.deltaTime * 15f;
            foreach (string theme in new[] { "Fantasy", "Horror", "SciFi" })
            {
                // eulerAngles.y wraps at 360, so the comparison holds only while the turned angle
                // stays below a full turn.
                Assert.Equal(turned, GameScene.Find($"Leftovers/{theme}Rotate").transform.eulerAngles.y, 3);
            }

            // The synthwave rotator turns at twice the rate of the other three.
            Assert.Equal(2 * turned, GameScene.Find("Leftovers/SynthwaveRotate").transform.eulerAngles.y, 3);
            GameScene.AssertNoErrors();
        }

        [Fact]
        public void The_prototype_leftovers_count_money_show_messages_recolour_votes_drop_loot_and_copy_materials()
        {
            GameScene.Boot();
            GameScene.LayOut("Leftovers");
            // All the timed checks below are measured from this moment in game time.
            float start = Time.time;
            InfoPanel.instance.AddMessage("Welcome");
            // The click is sent with null event data, straight to the vote button's handler.
            GameScene.Find("Leftovers/Vote/Button").GetComponent<UnityEngine.UI.Button>().OnPointerClick(null);
            // Putting the player on the loot's position is what lets the loot drop.
            GameScene.Find("Leftovers/Player").transform.position = GameScene.Find("Leftovers/Loot").transform.position;
            GameScene.Find("Leftovers/Props").SetActive(true);
            // After six seconds of game time the money counter, the message, the vote colour and
            // the loot can be checked together.
            EngineLoop.RunUntil(() => Time.time >= start + 6f);

            // At six seconds the counter reads 300; by nine seconds it has fallen to 0.
            Assert.Equal("Money: 300", GameScene.Find("Leftovers/Money/Text").GetComponent<TMP_Text>().text);
            // The Welcome message has already been removed from the info panel by this point.
            Assert.Equal(0, GameScene.Find("Leftovers/Info").transform.childCount);
            // The vote image has taken the colour (217, 98, 34), given as bytes divided by 255.
            Assert.Equal(new Color(217 / 255f, 98 / 255f, 34 / 255f, 1f), GameScene.Find("Leftovers/Vote").GetComponent<UnityEngine.UI.Image>().color);
            // GameObject.Find only finds active objects, so these checks pass whether Loot and
            // Sparks were destroyed or just switched off.
            Assert.Null(GameObject.Find("Loot"));
            Assert.Null(GameObject.Find("Sparks"));
            Assert.Equal(new Vector3(0f, 0f, 1f), GameScene.Find("Leftovers/Label").transform.forward);
            Material table = GameScene.Find("Leftovers/Props/Table").GetComponent<Renderer>().sharedMaterials[0];
            // The table's first material has been replaced by a copy with a different name, and
            // the chair points at the same instance.
            Assert.NotEqual("Wood", table.name);
            Assert.Same(table, GameScene.Find("Leftovers/Props/Chair").GetComponent<Renderer>().sharedMaterials[0]);
            EngineLoop.RunUntil(() => Time.time >= start + 9f);
            Assert.Equal("Money: 0", GameScene.Find("Leftovers/Money/Text").GetComponent<TMP_Text>().text);
        }
    
        [Fact]
        public void The_open_console_locks_the_character_controls_and_a_build_without_it_drops_the_console()
        {
            StartWith("Console");
            var console = Object.FindAnyObjectByType<QuantumConsole>();
            // Opening the console turns character controls off, and closing it turns them back on.
            console.Activate();
            Assert.False(GameManager.Input.IsCharacterControlsEnabled);
            console.Deactivate();
            Assert.True(GameManager.Input.IsCharacterControlsEnabled);

            // A second StartWith in the same test starts a fresh session, this time with the
            // console flag off.
            StartWith("Console", console: false);
            // With no console built in, "die" must leave the player alive and "ui" must not fail.
            QuantumConsoleProcessor.InvokeCommand("die");
            QuantumConsoleProcessor.InvokeCommand("ui");

            // Neither the console nor its health command component exists in a build without the
            // console.
            Assert.Null(Object.FindAnyObjectByType<QuantumConsole>());
            Assert.Null(Object.FindAnyObjectByType<DebugConsoleHealthCommands>());
            Assert.Equal(LifeState.Alive, GameManager.LocalPlayer.LifeStatus.LifeState);
            // Turning the console off also makes the recording tools report that they need it.
            Assert.Contains(GameScene.Errors, error => error.Contains("Recording tools require Quantum Console"));
        }

        [Fact]
        public void Typed_item_commands_spawn_the_named_item_before_the_player_and_despawn_them_all()
        {
            StartWith("Console");
            // The count before the commands is the baseline, since the layout may already hold
            // items.
            int before = GameManager.Items.ActiveItems.Count;

            QuantumConsoleProcessor.InvokeCommand("spawnitem Bread");
            // An unknown item name spawns nothing, so the count rises by exactly one, for the
            // bread.
            QuantumConsoleProcessor.InvokeCommand("spawnitem Nothing");
            EngineLoop.RunFrames(2);
            // The newest item is taken to be last in ActiveItems.
            var bread = GameManager.Items.ActiveItems.Last();
            Assert.Equal(before + 1, GameManager.Items.ActiveItems.Count);
            Assert.Equal("Bread", bread.Data.name);
            Vector3 player = GameManager.LocalPlayer.transform.position;
            // Items appear two units ahead of the player and 0.8 up; a player at the origin facing
            // +Z puts the bread at (0, 0.8, 2).
            Assert.Equal(player + GameManager.LocalPlayer.transform.forward * 2f + Vector3.up * 0.8f, bread.transform.position);

            QuantumConsoleProcessor.InvokeCommand("spawnmoney 7");
            EngineLoop.RunFrames(2);
            // The number typed after spawnmoney becomes the money item's remaining charges.
            Assert.Equal(7, GameManager.Items.ActiveItems.Last().GetComponent<MoneyThrowItemAction>().RemainingCharges);

            int spawned = GameManager.Items.ActiveItems.Count;
            QuantumConsoleProcessor.InvokeCommand("spawnallitems");
            EngineLoop.RunFrames(2);
            // spawnallitems adds one item for each ItemData asset found in Resources.
            Assert.Equal(spawned + Resources.LoadAll<Bralezo.Scripts.Gameplay.Inventory.ItemData>("").Length, GameManager.Items.ActiveItems.Count);

            QuantumConsoleProcessor.InvokeCommand("despawnallitems");
            EngineLoop.RunFrames(2);
            // despawnallitems clears every active item, the ones spawned above included.
            Assert.Empty(GameManager.Items.ActiveItems);
            GameScene.AssertNoErrors();
        }

        [Fact]
        public void Typed_life_state_commands_stun_kill_and_revive_the_local_player()
        {
            StartWith("Console");
            var status = GameManager.LocalPlayer.LifeStatus;

            // Each life-state command gets two frames before its state is read, and the states run
            // KnockedOut, then Dead, then Alive.
            QuantumConsoleProcessor.InvokeCommand("stun");
            EngineLoop.RunFrames(2);
            Assert.Equal(LifeState.KnockedOut, status.LifeState);
            QuantumConsoleProcessor.InvokeCommand("killp");
            EngineLoop.RunFrames(2);
            Assert.Equal(LifeState.Dead, status.LifeState);
            QuantumConsoleProcessor.InvokeCommand("revive");
            EngineLoop.RunFrames(2);
            Assert.Equal(LifeState.Alive, status.LifeState);
        }
    
        [Fact]
        public void Typed_world_commands_send_a_networked_event_spawn_blood_and_toggle_the_grill()
        {
            StartWith("Console");
            // The grill's state is read before the toggle, so the assert works whichever state the
            // layout starts in.
            bool burning = GameManager.Grill.Fuel.IsBurning;

            QuantumConsoleProcessor.InvokeCommand("networkedevent choose-your-ritual");
            QuantumConsoleProcessor.InvokeCommand("spawn-blood");
            QuantumConsoleProcessor.InvokeCommand("grilltoggle");
            // The toggle takes effect at once, before any frame runs, while the event and blood
            // need the frames below.
            Assert.NotEqual(burning, (bool)GameManager.Grill.Fuel.IsBurning);
            EngineLoop.RunFrames(2);

            // The choose-your-ritual event turns on the bell in the Console layout.
            Assert.True(GameScene.Find("Console/Bell").activeSelf);
            Assert.NotEmpty(Object.FindObjectsByType<CleanableBlood>());
        }

        [Fact]
        public void Typed_teleport_and_ui_commands_move_players_to_a_named_spot_and_hide_and_restore_the_ui()
        {
            StartWith("Console");
            var hud = GameScene.Find("Console/Hud").GetComponent<CanvasGroup>();

            QuantumConsoleProcessor.InvokeCommand("teleportall Cellar");
            EngineLoop.RunFrames(2);
            // The teleport target is the object named "SpawnPoint" followed by the typed spot
            // name.
            Assert.Equal(GameScene.Find("Console/SpawnPoint Cellar").transform.position, GameManager.LocalPlayer.transform.position);
            QuantumConsoleProcessor.InvokeCommand("teleportself Kitchen");
            // Both commands run in the same frame: the local player moves to the kitchen and the
            // HUD is hidden.
            QuantumConsoleProcessor.InvokeCommand("ui");
            EngineLoop.RunFrames(2);
            Assert.Equal(GameScene.Find("Console/SpawnPoint Kitchen").transform.position, GameManager.LocalPlayer.transform.position);
            Assert.Equal(0f, hud.alpha);

            QuantumConsoleProcessor.InvokeCommand("showui");
            // showui sets the alpha back at once, with no frames run in between.
            Assert.Equal(1f, hud.alpha);
        }
    
        [Fact]
        public void Play_mode_helpers_log_the_filtered_game_events_restore_particles_and_reset_the_test_npc()
        {
            StartWith("Tools");
            var logged = new List<string>();
            // Every log message from here on is collected, so the logger's output can be filtered.
            Application.logMessageReceived += (message, stackTrace, type) => logged.Add(message);
            var logger = GameScene.Find("Tools/Smoke").GetComponentInParent<Bralezo.Scripts.EditorTools.GameEventLogger>();
            logger.LoggingActive = true;
            // With this filter only LifeStateChangedEvent should be logged.
            logger.EventsFilter.Add("LifeStateChangedEvent");

            // The stun raises a LifeStateChangedEvent, which is the one event expected in the log.
            QuantumConsoleProcessor.InvokeCommand("stun");
            EngineLoop.RunFrames(2);
            // Resetting the test NPC should switch its hat off.
            GameScene.Find("Tools/Npc").GetComponent<Bralezo.Scripts.Gameplay.Characters.NpcCharacter>().Reset();

            Assert.Single(logged, message => message.StartsWith("[LifeStateChangedEvent]"));
            // Any other event-tagged message, found by its "Event] " marker, would mean the filter
            // let it through.
            Assert.DoesNotContain(logged, message => message.Contains("Event] ") && !message.StartsWith("[LifeStateChangedEvent]"));
            var smoke = GameScene.Find("Tools/Smoke").GetComponent<ParticleSystem>();
            // Three particle settings are compared in one tuple: a fixed seed of 42, no auto seed,
            // and a time of 2 seconds.
            Assert.Equal((42u, false, 2f), (smoke.randomSeed, smoke.useAutoRandomSeed, smoke.time));
            Assert.False(GameScene.Find("Tools/Npc/Hat").activeSelf);
            // The play-mode helper reports this player as index 1.
            Assert.Equal(1, Bralezo.Scripts.EditorTools.MultiplayerPlayModePlayerId.GetPlayerIndex());
        }
    
        [Fact]
        public void A_trailer_command_runs_its_events_on_the_next_tick_and_the_trailer_camera_follows_the_main_one()
        {
            StartWith("Trailer");
            var handler = Object.FindAnyObjectByType<Bralezo.Scripts.Trailer.TrailerCommandHandler>();
            var trailerCamera = GameObject.Find("TrailerCam").GetComponent<Bralezo.Scripts.Trailer.SmoothedTrailerCamera>();
            GameScene.Find("Trailer/MainCam").transform.position = new Vector3(1f, 2f, 3f);
            GameObject beam = GameScene.Find("Trailer/Beam");

            // A command's events run on the next tick, so one frame runs before the next command
            // is sent.
            handler.ExecuteCommand(1);
            EngineLoop.RunFrame();
            // Id 9 is not a known command and is only reported as an error.
            handler.ExecuteCommand(9);
            trailerCamera.Toggle();
            trailerCamera.ToggleHeadLocked();
            // Sixty frames let the trailer camera smooth its way onto the main camera's position.
            EngineLoop.RunFrames(60);

            // Command 1 switched the beam off.
            Assert.False(beam.activeSelf);
            Assert.Contains(GameScene.Errors, error => error.Contains("trailer command not found: 9"));
            Assert.True(trailerCamera.GetComponent<Camera>().enabled);
            // Toggling hands rendering from the main camera to the trailer camera.
            Assert.False(GameScene.Find("Trailer/MainCam").GetComponent<Camera>().enabled);
            Assert.Equal(new Vector3(1f, 2f, 3f), trailerCamera.transform.position);
            // With head lock on, the trailer view runs no smoothing steps on the head offset.
            Assert.Equal(0, GameScene.Find("Trailer/MainCam").GetComponent<Opsive.UltimateCharacterController.Camera.CameraController>()
                .GetViewType<Bralezo.Scripts.Trailer.TrailerFirstPersonCombatView>().SmoothHeadOffsetSteps);
            Assert.NotEqual(0f, GameScene.Find("Trailer/Spinner").transform.eulerAngles.y);
        }

        [Fact]
        public void Typed_freecam_commands_fly_a_free_camera_that_presents_the_player_and_give_control_back()
        {
            StartWith("PlayerCamera");
            var playerCamera = Object.FindAnyObjectByType<Bralezo.Scripts.CharacterController.PlayerCamera.PlayerCameraController>();
            var animator = GameManager.LocalPlayer.GetComponentInChildren<Animator>();

            QuantumConsoleProcessor.InvokeCommand("freecam");
            // 12 is within the allowed range; 500 is refused, the speed stays at 12, and a range
            // error is logged.
            QuantumConsoleProcessor.InvokeCommand("freecam-speed 12");
            QuantumConsoleProcessor.InvokeCommand("freecam-speed 500");
            Assert.True(playerCamera.IsFreeCameraActive);
            Assert.Equal(12f, playerCamera.FreeCamera.MoveSpeed);
            // While the free camera flies, the player's animator runs even when off-screen, so the
            // player stays animated on camera.
            Assert.Equal(AnimatorCullingMode.AlwaysAnimate, animator.cullingMode);
            // Character controls stay off while the free camera has control.
            Assert.False(GameManager.Input.IsCharacterControlsEnabled);
            QuantumConsoleProcessor.InvokeCommand("freecam-player");
            Assert.True(playerCamera.IsFreeCameraPlayerControlActive);

            // Switching the free camera off gives the controls back to the character.
            QuantumConsoleProcessor.InvokeCommand("freecam-enable false");
            Assert.False(playerCamera.IsFreeCameraActive);
            Assert.True(GameManager.Input.IsCharacterControlsEnabled);
            Assert.Contains(GameScene.Errors, error => error.Contains("Speed must be between 0.05 and 200."));
        }
    
        [Fact]
        public void Typed_god_event_commands_launch_an_event_for_a_god_and_cancel_it()
        {
            StartWith("Console");
            var godEvents = GameManager.God.GodEvents;
            // God events are only started once the game reaches ritual selection; up to 300 frames
            // are allowed for that.
            Assert.True(EngineLoop.RunUntil(() => GameManager.Instance.GameStateManager.CurrentGameState.Value == GameStateManager.GameState.RitualSelection, 300));

            // The command takes an event id and a god name.
            QuantumConsoleProcessor.InvokeCommand("eventstart god-event-mist GoldenFreye");
            // Assert.Single also returns the one active event, so its state can be followed below.
            var godEvent = Assert.Single(godEvents.ActiveGodEvents);
            Assert.Equal((Gods.GoldenFreye, "GodEventMist"), (godEvent.God, godEvent.EventConfiguration.name));
            // The event needs up to 600 frames to move into Running.
            Assert.True(EngineLoop.RunUntil(() => godEvent.State == Bralezo.Scripts.Gameplay.Rituals.GodEvents.RuntimeGodEventState.Running, 600));

            QuantumConsoleProcessor.InvokeCommand("eventcancel GoldenFreye");
            // Cancelling sets the state to Cancelled at once, with no frames run in between.
            Assert.Equal(Bralezo.Scripts.Gameplay.Rituals.GodEvents.RuntimeGodEventState.Cancelled, godEvent.State);
        }
    
        [Fact]
        public void A_typed_meteor_falls_where_the_player_who_typed_it_stands_and_kills_them()
        {
            GameScene.Boot();
            // Host and client share the session code MTR234; the client's runner becomes the
            // current BralezoLifeCycleManager runner.
            NetworkRunner host = GameScene.HostElsewhere("MTR234");
            GameScene.JoinAsClient("MTR234");
            NetworkRunner client = BralezoLifeCycleManager.Runner;
            // The two players stand 60 units apart on x, so where the meteor lands shows whose
            // command it was.
            GameManager.Players.GetPlayer(host.LocalPlayer).SetPosition(new Vector3(30f, 0f, 0f));
            GameManager.Players.GetPlayer(client.LocalPlayer).SetPosition(new Vector3(-30f, 0f, 0f));
            EngineLoop.RunFrames(2);

            // The client's player types the command; its RPC reaches the host, which drops the meteor.
            NetworkRunner.Acting = client;
            // The finally block clears Acting even if the command throws, so later calls are not
            // made as the client.
            try
            {
                QuantumConsoleProcessor.InvokeCommand("meteor");
            }
            finally
            {
                NetworkRunner.Acting = null;
            }

            FallingMeteor meteor = Object.FindAnyObjectByType<FallingMeteor>();
            // The meteor lands over the client at x = -30, compared to one decimal place, and not
            // over the host at +30.
            Assert.Equal(-30f, meteor.transform.position.x, 1);
            // Only the client dies; the host, far from the impact, stays alive.
            Assert.True(EngineLoop.RunUntil(() => GameManager.Players.GetPlayer(client.LocalPlayer).LifeStatus.LifeState == LifeState.Dead, 120));
            Assert.Equal(LifeState.Alive, GameManager.Players.GetPlayer(host.LocalPlayer).LifeStatus.LifeState);
        }

        [Fact]
        public void The_game_tester_launches_and_ends_god_events_starts_a_ritual_spawns_a_customer_and_drives_it()
        {
            StartWith("Console");
            // The tester commands need ritual selection, reached within up to 300 frames.
            Assert.True(EngineLoop.RunUntil(() => GameManager.Instance.GameStateManager.CurrentGameState.Value == GameStateManager.GameState.RitualSelection, 300));
            // The ritual commands are created with new, not found in the scene.
            var rituals = new Bralezo.Scripts.EditorTools.GameTesterRitualCommands();
            var tester = Object.FindAnyObjectByType<Bralezo.Scripts.EditorTools.GameTesterIntegration>();

            rituals.LaunchGodEvent(Gods.GourdOnRamsEye, Resources.Load<Bralezo.Scripts.Gameplay.Rituals.GodEvents.GodEventConfiguration>("Rituals/GodEventMist"));
            EngineLoop.RunFrames(2);
            var godEvent = Assert.Single(GameManager.God.GodEvents.ActiveGodEvents);
            // Moving the event straight to Failed must hold through the customer spawn and the
            // frames after it.
            rituals.TransitionGodEvent(Gods.GourdOnRamsEye, Bralezo.Scripts.Gameplay.Rituals.GodEvents.RuntimeGodEventState.Failed);
            Bralezo.Scripts.EditorTools.GameTesterIntegration.SpawnCustomer();
            EngineLoop.RunFrames(2);
            Assert.Equal(Bralezo.Scripts.Gameplay.Rituals.GodEvents.RuntimeGodEventState.Failed, godEvent.State);
            // The customer may take up to 300 frames to appear, and 30 more frames give it time to
            // be placed in a party.
            Assert.True(EngineLoop.RunUntil(() => GameManager.NpcActors.Actors.Count > 0, 300));
            EngineLoop.RunFrames(30);
            Assert.NotEmpty(GameManager.NpcActors.Actors);
            Assert.All(GameManager.NpcActors.Actors, npc => Assert.NotNull(npc.Party));

            // The NPC commands act on the actor set here, the first customer.
            var npcs = new Bralezo.Scripts.EditorTools.GameTesterNpcCommands { NPC = GameManager.NpcActors.Actors[0] };
            var hungry = npcs.NPC.GetComponentInChildren<Bralezo.Scripts.Gameplay.Characters.Brain.Customer.CustomerNpcBehaviour>().HungryState;
            // Turning the bathroom visit on makes it the active state of the customer's hunger
            // state machine, and turning it off leaves it.
            npcs.ToggleState(Bralezo.Scripts.EditorTools.NpcTestCommand.BathroomVisit, true);
            EngineLoop.RunFrames(2);
            Assert.IsType<Bralezo.Scripts.Gameplay.Characters.Brain.Customer.BathroomVisitState>(hungry.ActiveState);
            npcs.ToggleState(Bralezo.Scripts.EditorTools.NpcTestCommand.BathroomVisit, false);
            EngineLoop.RunFrames(2);
            Assert.IsNotType<Bralezo.Scripts.Gameplay.Characters.Brain.Customer.BathroomVisitState>(hungry.ActiveState);
            npcs.SetSuspicionLevel(0.5f);
            EngineLoop.RunFrames(2);
            // The suspicion level is compared to one decimal place.
            Assert.Equal(0.5f, npcs.NPC.Suspicion.CurrentSuspicionLevel.Value, 1);
            // The player is knocked out before the ritual starts, and starting the ritual does not
            // change that state.
            tester.SetActorLifeState(GameManager.LocalPlayer, LifeState.KnockedOut);
            rituals.StartRitual();
            EngineLoop.RunFrames(2);
            Assert.Equal(LifeState.KnockedOut, GameManager.LocalPlayer.LifeStatus.LifeState);
            // Up to 600 frames are allowed for the game to reach RitualInProgress.
            Assert.True(EngineLoop.RunUntil(() => rituals.ActualGameState == GameStateManager.GameState.RitualInProgress, 600));
            GameScene.AssertNoErrors();
        }

        [Fact]
        public void Developer_shortcut_keys_switch_the_outfit_over_the_network_and_only_while_the_character_takes_input()
        {
            // Only this test turns the shortcut flag on, which is what lets the developer keys
            // work.
            StartWith("Shortcuts", shortcuts: true);
            // The intro is skipped so the character takes input before the keys are pressed.
            GameScene.SkipIntro();
            EngineLoop.RunFrames(1);
            var outfit = GameManager.LocalPlayer.GetComponentInChildren<Bralezo.Scripts.Gameplay.Network.Characters.Player.PlayerCustomizationControls>();
            var before = outfit.Color;

            // O changes the outfit colour and H switches the lamp off, both within three frames.
            UnityEngine.InputSystem.InputSystem.PressAndRelease("<Keyboard>/o");
            UnityEngine.InputSystem.InputSystem.PressAndRelease("<Keyboard>/h");
            EngineLoop.RunFrames(3);
            Assert.NotEqual(before, outfit.Color);
            Assert.False(GameScene.Find("Shortcuts/Lamp").activeSelf);

            // Once character controls are off, pressing O leaves the colour as it was.
            GameManager.Input.DisableCharacterControls(outfit.gameObject);
            var after = outfit.Color;
            UnityEngine.InputSystem.InputSystem.PressAndRelease("<Keyboard>/o");
            EngineLoop.RunFrames(3);
            Assert.Equal(after, outfit.Color);
        }

        [Fact]
        public void The_legacy_networked_health_applies_requested_damage_death_and_revival_to_the_character_health()
        {
            StartWith("Legacy");
            var knight = GameScene.Find("Legacy/Knight").GetComponent<Bralezo.Scripts.Gameplay.Network.FusionUCCFacade.NetworkedHealthUCC>();
            var health = knight.GetComponent<Opsive.UltimateCharacterController.Traits.CharacterHealth>();
            // A hit collider id of -1 is sent together with the 30-point damage.
            var hit = new Bralezo.Scripts.Gameplay.Network.FusionUCCFacade.NetworkedHealthUCC.HealthChangeData { Amount = 30f, HitColliderID = -1 };

            // Reviving a living knight changes nothing: its health stays 30 below its full 100, at
            // 70.
            knight.RequestDamage(hit);
            knight.RequestRevive();
            Assert.Equal(70f, health.HealthValue);
            hit.Amount = 100f;
            // Two 100-point hits bring health to zero and no lower, so the second one lands on a
            // dead character.
            knight.RequestDamage(hit);
            knight.RequestDamage(hit);
            EngineLoop.RunFrames(2);
            Assert.Equal(0f, health.HealthValue);

            // A revive after death brings health back to the full 100.
            knight.RequestRevive();
            EngineLoop.RunFrames(2);
            Assert.Equal(100f, health.HealthValue);
        }
    }
}
