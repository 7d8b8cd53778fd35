/*
 * Runs end-to-end xUnit tests against the live game scene. They drive it frame by frame through
 * EngineLoop and simulated input to check knockout, death and skull revival, the grill's lever,
 * fuel, refuelling and kill countdown, the game-over, retry and demo-finished flows, and a ritual
 * fire trap. Each test starts its own game through GameScene, usually by way of a helper, and then
 * uses shared static helpers. Request asks for a life state and lets three frames pass. State and
 * SetState read and move the game state machine. StartRitual and StartRitualWithEmptyGrill reach a
 * running ritual, and SpawnItem network-spawns an item from its ItemData. Most assertions follow a
 * fixed number of frames, so those frame counts are part of what each test checks.
 */
using System.Collections.Generic;
using Bralezo.Scripts;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.Gameplay;
using Bralezo.Scripts.CharacterController.Interactables;
using Bralezo.Scripts.Gameplay.Characters.Skull;
using Bralezo.Scripts.Gameplay.GrillDomain;
using Bralezo.Scripts.Gameplay.Health;
using Bralezo.Scripts.Gameplay.Inventory;
using Bralezo.Scripts.Gameplay.Inventory.ItemUsage.UseActionImplementations.MoneyThrow;
using Bralezo.Scripts.Gameplay.Rituals;
using Bralezo.Scripts.Utils;
using Bralezo.Scripts.Menus.DemoFinishedScreen;
using GodspearP.UIElements;
using Fusion;
using QFSW.QC;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Bralezo.Scripts.Menus.Popups.Implementations;
using Xunit;
using GameState = Bralezo.Scripts.GameStateManager.GameState;
using Assert = Xunit.Assert;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>
    /// Holds no instance state: every helper is static and reads the running game through
    /// GameManager, so each test depends only on the scene it starts itself.
    /// </summary>
    public class HealthAndGrillTests
    {
        [Fact]
        public void Knockout_takes_the_players_controls_and_revive_gives_them_back()
        {
            GameScene.StartSinglePlayer();
            PlayerActor player = GameManager.LocalPlayer;
            // The child named Collider is the body object that a knockout switches off. Its
            // activeSelf is checked alongside the controller and the input processor.
            GameObject body = player.transform.Find("Collider").gameObject;

            // A knockout has to turn off three things together: the KCC, the ActorInputProcessor
            // component and the body object. Revival has to turn all three back on.
            Request(player, LifeState.KnockedOut);
            Assert.Equal(LifeState.KnockedOut, player.LifeStatus.LifeState);
            Assert.False(player.KCC.IsActive);
            Assert.False(player.GetComponent<ActorInputProcessor>().enabled);
            Assert.False(body.activeSelf);

            Request(player, LifeState.Alive);
            Assert.True(player.KCC.IsActive);
            Assert.True(player.GetComponent<ActorInputProcessor>().enabled);
            Assert.True(body.activeSelf);

            // A knocked-out player lets go of what it holds, and its animator plays the life state.
            Item cleaver = SpawnItem("Items/Cleaver", player.transform.position);
            // The pickup request is only applied over the following frames, so two frames run
            // before the knockout that should make the player let go.
            player.Inventory.RequestPickupItem(cleaver);
            EngineLoop.RunFrames(2);
            Request(player, LifeState.KnockedOut);
            Assert.False(cleaver.IsHeld);
            // The animator parameter is compared with the enum's numeric value, so the LifeState
            // enum order and the animator's integer values have to agree.
            Assert.Equal((int)LifeState.KnockedOut, player.Animator.GetInteger("LifeState"));
            // Fails the test if anything was logged as an error at any point in the sequence.
            GameScene.AssertNoErrors();
        }
    
        [Fact]
        public void Pulling_the_grill_lever_opens_the_grill_and_pushing_it_closes_it()
        {
            StartAndSkipIntro();
            // Half a metre on the -z side of the lever, so the lever is what the interact key acts
            // on.
            GameManager.LocalPlayer.SetPosition(GameManager.Grill.transform.Find("Lever").position + new Vector3(0f, 0f, -0.5f));

            PressInteract();
            // The first press opens the grill and the second closes it, so the lever toggles
            // rather than setting a fixed state.
            Assert.True(GameManager.Grill.IsOpen);
            PressInteract();
            Assert.False(GameManager.Grill.IsOpen);

            // The closed grill, looked at, tells what it is and that it is not burning.
            GameManager.LocalPlayer.SetPosition(GameManager.Grill.transform.position + new Vector3(0f, 0f, -1.5f));
            // Three frames pass after the move so the HUD's interaction texts reflect the new
            // position before they are read.
            EngineLoop.RunFrames(3);
            Transform hud = GameScene.Find("Hud").transform;
            // Both texts are compared as one tuple, so a failure shows the name and the message
            // together.
            Assert.Equal(("Demonic Furnace", "Not burning right now"),
                (hud.Find("Interaction/Name").GetComponent<TMP_Text>().text, hud.Find("Interaction/Message").GetComponent<TMP_Text>().text));
        }

        /// <summary>
        /// Returns the local player of a single-player game whose intro has already been skipped.
        /// </summary>
        private static PlayerActor StartAndSkipIntro()
        {
            GameScene.StartSinglePlayer();
            GameScene.SkipIntro();
            return GameManager.LocalPlayer;
        }

        private static void PressInteract()
        {
            // Five frames run before the tap, so a position set just before the call takes effect
            // before E is pressed.
            EngineLoop.RunFrames(5);
            GameScene.Tap("<Keyboard>/e");
        }

        [Fact]
        public void A_dead_player_becomes_a_skull_and_a_band_aid_on_it_brings_them_back()
        {
            // Boots and hosts rather than starting single player, so that a second runner can
            // later join the same session; the callback throws if hosting fails.
            GameScene.Boot();
            BralezoLifeCycleManager.HostGame(() => throw new System.InvalidOperationException("The game was not hosted."));
            // Waits until the game is busy and a local player exists, which is when the hosted run
            // has really started.
            GameScene.RunUntil(() => GameManager.IsGameBusy && GameManager.LocalPlayer != null, "the game is hosted");
            GameScene.SkipIntro();
            // Hosting logs that Steam, which is not here, can't make a lobby.
            GameScene.Errors.Clear();
            PlayerActor helper = GameManager.LocalPlayer;
            // The helper stands at z -22 with identity rotation, so it faces +z. The band-aid
            // hangs half a metre ahead at hand height, where tapping F picks it up.
            helper.SetPosition(new Vector3(-20f, 0f, -22f));
            helper.SetRotation(Quaternion.identity);
            Item bandAid = SpawnItem("BandAid", new Vector3(-20f, 1.6f, -21.5f));
            EngineLoop.RunFrames(2);
            GameScene.Tap("<Keyboard>/f");

            // A second NetworkRunner is made from the resource prefab and joined as a client under
            // the host's session name, giving a second player inside the same process.
            var joined = Object.Instantiate(Resources.Load<GameObject>("NetworkRunner")).GetComponent<NetworkRunner>();
            joined.StartGame(new StartGameArgs { GameMode = GameMode.Client, SessionName = GameManager.Runner.SessionInfo.Name });
            GameScene.RunUntil(() => GameManager.Players.PlayerCount == 2, "another player joined");
            // The joined player is found by the client runner's PlayerRef and placed at z -20, two
            // metres in front of the helper.
            PlayerActor player = GameManager.Players.GetPlayer(joined.LocalPlayer);
            player.SetPosition(new Vector3(-20f, 0f, -20f));
            // The death should leave a PlayerSkull tied to this player while the helper still
            // holds the band-aid.
            Request(player, LifeState.Dead);
            var skull = Object.FindAnyObjectByType<PlayerSkull>();
            Assert.Same(player, skull.Player);
            Assert.Same(bandAid, helper.Inventory.HeldItem);
            // The helper's look is aimed from its camera handle straight at the skull, so the left
            // click that follows uses the band-aid on it.
            helper.SetRotation(Quaternion.LookRotation(skull.transform.position - helper.transform.Find("CameraHandle").position));
            EngineLoop.RunFrames(5);
            GameScene.Tap("<Mouse>/leftButton");
            // After 110 frames the player must still be dead, yet the band-aid must sit in the
            // skull's BandAidHolder. Revival is therefore delayed, not immediate.
            EngineLoop.RunFrames(110);
            Assert.Equal(LifeState.Dead, player.LifeStatus.LifeState);
            Assert.Equal(skull.transform.Find("BandAidHolder").position, bandAid.transform.position);

            // Revival is then expected within 120 more frames.
            Assert.True(EngineLoop.RunUntil(() => player.LifeStatus.LifeState == LifeState.Alive, 120));
            EngineLoop.RunFrames(2);
            // Unity's overloaded == treats destroyed objects as null, so this checks that both the
            // skull and the band-aid were destroyed on revival.
            Assert.True(skull == null && bandAid == null);
            GameScene.AssertNoErrors();
        }
    
        [Fact]
        public void A_skull_on_the_resurrection_table_of_a_hosted_game_revives_with_a_body_part_and_other_items_are_shot_back()
        {
            GameScene.Boot();
            BralezoLifeCycleManager.HostGame(() => throw new System.InvalidOperationException("Hosting failed."));
            GameScene.RunUntil(() => GameManager.LocalPlayer != null, "the hosted run started");
            PlayerActor player = GameManager.LocalPlayer;
            // Dying in the hosted game leaves a skull item, which is then laid on the resurrection
            // table.
            Request(player, LifeState.Dead);
            Transform table = Object.FindAnyObjectByType<ResurrectionTable>().transform;
            Item skull = Object.FindAnyObjectByType<PlayerSkull>().Item;
            skull.SetPositionAndRotation(table.position, Quaternion.identity);

            // First offering: a band-aid next to the skull. After 60 frames it must have been
            // given some velocity.
            Item bandAid = SpawnItem("BandAid", table.position);
            EngineLoop.RunFrames(60);
            // The offering is refused: what lies on the table is shot back.
            Assert.True(bandAid.RigidBody.linearVelocity.sqrMagnitude > 0f);
            // The refused item is removed and the skull laid back on the table, so the second
            // offering starts from the same setup.
            bandAid.Despawn();
            skull.SetPositionAndRotation(table.position, Quaternion.identity);

            // A body part is accepted. After 240 frames the player is still dead, revival follows
            // within 90 more frames, and the body part is consumed.
            Item bodyPart = SpawnItem("Restaurant/BodyPart", table.position);
            EngineLoop.RunFrames(240);
            Assert.Equal(LifeState.Dead, player.LifeStatus.LifeState);
            Assert.True(EngineLoop.RunUntil(() => player.LifeStatus.LifeState == LifeState.Alive, 90));
            EngineLoop.RunFrames(2);
            Assert.True(bodyPart == null);
        }

        [Fact]
        public void A_held_mop_cleans_the_blood_the_player_looks_at()
        {
            PlayerActor player = StartAndSkipIntro();
            // The console command creates the puddle; the first CleanableBlood found is the one
            // the test cleans.
            QuantumConsoleProcessor.InvokeCommand("spawn-blood");
            EngineLoop.RunFrames(2);
            CleanableBlood blood = Object.FindObjectsByType<CleanableBlood>()[0];
            // Local position of the camera handle; its y is the eye height above the player's
            // feet.
            Vector3 eye = player.transform.Find("CameraHandle").localPosition;

            // Stand back from the puddle with a mop before the eyes: pick it up, then look 60 degrees down at the puddle.
            player.SetPosition(blood.transform.position - new Vector3(0f, blood.transform.position.y, (eye.y - blood.transform.position.y) / (float)System.Math.Tan(System.Math.PI / 3)));
            EngineLoop.RunFrames(2);
            // The mop is spawned 0.8 m in front of the eyes along +z, so holding F picks it up.
            Item mop = SpawnItem("Mop", player.transform.position + eye + Vector3.forward * 0.8f);
            EngineLoop.RunFrames(3);
            Hold("<Keyboard>/f", 5);
            Assert.True(mop.IsHeld);
            // A y delta of -60 pitches the view 60 degrees down, the same sign flip seen when (30,
            // -10) becomes a look rotation of (10, 30) in the movement test.
            InputSystem.Set("<Mouse>/delta", new Vector2(0f, -60f));
            EngineLoop.RunFrames(2);
            Assert.Same(blood, player.LookAt.DetectedObject);

            Hold("<Mouse>/leftButton", 60);
            // About 60 frames of use clean roughly half the puddle, and it is still cleanable.
            // Another 180 frames finish it, and the puddle is destroyed within 60 more.
            Assert.InRange(blood.DisplayedAmountCleaned, 0.4f, 0.6f);
            Assert.True(blood.CanBeCleaned);
            Hold("<Mouse>/leftButton", 180);
            Assert.True(EngineLoop.RunUntil(() => blood == null, 60));
        }

        /// <summary>
        /// Presses a control, keeps it down for the given number of frames, then releases it and
        /// runs two frames so the release is processed before the caller asserts.
        /// </summary>
        private static void Hold(string control, int frames)
        {
            InputSystem.Press(control);
            EngineLoop.RunFrames(frames);
            InputSystem.Release(control);
            EngineLoop.RunFrames(2);
        }

        /// <summary>
        /// Loads the ItemData at the resource path and spawns its ItemPrefab through the runner. It
        /// runs no frames itself, so callers wait before relying on the item.
        /// </summary>
        private static Item SpawnItem(string data, Vector3 position) =>
            GameManager.Runner.Spawn(Resources.Load<ItemData>(data).ItemPrefab, position).GetComponent<Item>();

        [Fact]
        public void Death_spills_blood_and_a_plain_knockout_spills_none()
        {
            GameScene.StartSinglePlayer();
            PlayerActor player = GameManager.LocalPlayer;

            // A knockout alone must spawn no blood; only the death that follows should.
            Request(player, LifeState.KnockedOut);
            Assert.Empty(Object.FindObjectsByType<CleanableBlood>());

            Request(player, LifeState.Dead);
            CleanableBlood[] blood = Object.FindObjectsByType<CleanableBlood>();
            // Two to four puddles, halved in a game of two players or fewer.
            Assert.InRange(blood.Length, 1, 2);
        }
    
        [Fact]
        public void The_grill_burns_its_fuel_during_a_ritual_at_the_single_player_rate_and_money_refuels_it()
        {
            GameScene.StartSinglePlayer();
            GrillFuel fuel = GameManager.Grill.Fuel;
            // Waits up to 60 frames for ritual selection. The two extra frames let the grill
            // settle before its starting fuel of 40 is read.
            Assert.True(EngineLoop.RunUntil(() => State == GameState.WaitingForPlayersToSelectRitual, 60));
            EngineLoop.RunFrames(2);
            Assert.Equal(40f, fuel.Fuel);
            Assert.False(fuel.IsBurning);
            Transform bar = GameScene.Find("Hud/GrillFuel/Bar").transform;
            Assert.False(bar.GetComponent<AppearableElement>().IsVisible);

            // Events are collected from here on, so the warning published when the ritual starts
            // can be checked.
            var published = new List<NetworkedEventConfig>();
            GameManager.NetworkedEvents.OnEventPublished += published.Add;
            // Starting the ritual must light and open the grill, show the fuel bar and publish the
            // almost-empty warning.
            SetState(GameState.RitualInProgress);
            Assert.True(fuel.IsBurning && GameManager.Grill.IsOpen);
            Assert.True(bar.GetComponent<AppearableElement>().IsVisible);
            Assert.Contains(Resources.Load<NetworkedEventConfig>("GrillAlmostEmpty"), published);

            float before = fuel.Fuel;
            // The expected burn is computed from runner ticks, not frames, because the number of
            // simulation ticks in 120 frames is not fixed. For example, 120 ticks at a DeltaTime
            // of 1/60 is 2 s, which burns 0.2777778 × 0.6 × 2 ≈ 0.333 fuel.
            int tick = GameManager.Runner.Tick;
            EngineLoop.RunFrames(120);
            // 0.2777778 fuel a second, at 0.6 in single player.
            Assert.Equal(before - 0.2777778f * 0.6f * (GameManager.Runner.Tick - tick) * GameManager.Runner.DeltaTime, fuel.Fuel, 3);

            before = fuel.Fuel;
            // One fill adds a bill's 40 fuel. The 39.9 lower bound leaves room for the one frame
            // of burning that follows.
            GameManager.Grill.GetComponentInChildren<GrillMoneyInputTrigger>().RequestFillWithMoney(Vector3.zero);
            EngineLoop.RunFrames(1);
            Assert.InRange(fuel.Fuel, before + 39.9f, before + 40f);
            // The HUD's bar shows the fuel left, with a divider every 40 (a bill's worth) of the 200.
            Assert.Equal(fuel.Fuel / 200f, bar.Find("Fill").GetComponent<Image>().fillAmount, 3);
            Assert.Equal(5, bar.Find("Dividers").childCount);
        }

        [Fact]
        public void Bills_dropped_into_the_burning_grill_feed_it_and_anything_else_is_shot_back()
        {
            StartRitual();
            GrillFuel fuel = GameManager.Grill.Fuel;
            Vector3 input = GameManager.Grill.transform.Find("MoneyInput").position;

            float before = fuel.Fuel;
            // The spawn callback sets the bill's charges to 2 before it enters the game, so this
            // single bill should be worth two fills, 80 fuel.
            Item bill = GameManager.Runner.Spawn(Resources.Load<ItemData>("Restaurant/Money").ItemPrefab, input, null, null,
                (runner, spawned) => spawned.GetComponent<MoneyThrowItemAction>().SetMaxCharges(2)).GetComponent<Item>();
            Item bandAid = SpawnItem("BandAid", input);
            EngineLoop.RunFrames(60);

            Assert.True(bill == null);
            // The bill is consumed, and the 79 lower bound leaves slack for burning during the 60
            // frames.
            Assert.InRange(fuel.Fuel, before + 79f, before + 80f);
            // Anything else dropped in is shot back out of the grill along +z.
            Assert.True(bandAid != null && bandAid.RigidBody.linearVelocity.z > 0f);
        }

        [Fact]
        public void An_empty_burning_grill_counts_down_then_kills_every_player()
        {
            StartRitualWithEmptyGrill();
            GrillKillSequence killSequence = GameManager.Grill.KillSequence;
            PlayerActor player = GameManager.LocalPlayer;

            // After 300 frames on an empty grill the player is still alive and the countdown reads
            // about 5 s.
            EngineLoop.RunFrames(300);
            Assert.Equal(LifeState.Alive, player.LifeStatus.LifeState);
            Assert.InRange(killSequence.KillSequenceTime, 4.5f, 5.5f);
            Assert.True(GameScene.Find("Hud/GrillFuel/EmptyTimer").GetComponent<AppearableElement>().IsVisible);
            // The HUD counts the seconds left down, under the bar and in a popup over the screen.
            string second = Mathf.CeilToInt(killSequence.KillSequenceTime).ToString();
            Assert.Equal((second, second), (GameScene.Find("Hud/GrillFuel/EmptyTimer/Countdown").GetComponent<TMP_Text>().text,
                GameScene.Find("Hud/GrillFailure").GetComponentInChildren<TMP_Text>(true).text));

            // The countdown kills the player within 360 more frames and stops at exactly 0.
            Assert.True(EngineLoop.RunUntil(() => player.LifeStatus.LifeState == LifeState.Dead, 360));
            Assert.Equal(0f, killSequence.KillSequenceTime);
        }

        [Fact]
        public void A_player_thrown_into_the_empty_grill_dies_and_refuels_it()
        {
            StartRitualWithEmptyGrill();
            PlayerActor player = GameManager.LocalPlayer;

            // Placing the player in the Fire child must kill it within 10 frames and bring the
            // fuel up to about 40.
            player.SetPosition(GameManager.Grill.transform.Find("Fire").position);
            Assert.True(EngineLoop.RunUntil(() => player.LifeStatus.LifeState == LifeState.Dead, 10));
            EngineLoop.RunFrames(2);
            Assert.InRange(GameManager.Grill.Fuel.Fuel, 39.9f, 40f);
        }

        [Fact]
        public void When_every_player_is_dead_the_game_is_over_and_the_panel_hands_back_the_cursor()
        {
            GameScene.StartSinglePlayer();
            PlayerActor player = GameManager.LocalPlayer;
            // One ritual is completed first, so the game-over panel has a count of 1 to show.
            GameManager.Ritual.CompleteRitual(Resources.Load<RitualConfiguration>("Rituals/RitualBreadOffering"), Gods.GourdOnRamsEye);

            Request(player, LifeState.Dead);
            // In single player the one dead player is every player, so the state moves to GameOver
            // at once.
            Assert.Equal(GameState.GameOver, State);
            var panel = Object.FindAnyObjectByType<GameOverPanel>();
            Assert.True(panel.IsOpen);
            Assert.Equal("Rituals Completed for the Gourdon Ramseye (1/10)", panel.transform.Find("Progress/Count").GetComponent<TMP_Text>().text);
            Assert.False(GameManager.ActiveRunData.IsBusy);

            // After 70 frames the panel has to have released character controls and the cursor
            // lock.
            EngineLoop.RunFrames(70);
            Assert.False(GameManager.Input.IsCharacterControlsEnabled);
            Assert.False(GameManager.Input.IsCursorLocked);
        }

        [Fact]
        public void The_retry_vote_reloads_the_game_scene_as_another_try_of_the_same_run()
        {
            GameScene.StartSinglePlayer();
            // The run count and the current GameManager are stored. A reload shows up as a
            // different GameManager instance.
            int runs = GameManager.ActiveRunData.RunCount.Value;
            GameManager firstScene = GameManager.Instance;

            // In single player this one click is the whole vote.
            Object.FindAnyObjectByType<RetryButton>().GetComponent<ClickableElement>().Click();
            Assert.True(EngineLoop.RunUntil(() => GameManager.Instance != firstScene && GameManager.IsGameBusy && GameManager.LocalPlayer != null, 600));
            // A retry keeps the same run number and counts a second try.
            Assert.Equal(runs, GameManager.ActiveRunData.RunCount.Value);
            Assert.Equal(2, GameManager.ActiveRunData.TryCount);
        }

        [Fact]
        public void A_retry_waits_for_every_players_vote_and_a_second_click_adds_none()
        {
            // Host and client run in the same process and meet through the session name shared by
            // both helpers.
            StartHost();
            JoinAsClient();
            GameManager scene = GameManager.Instance;
            var retry = Object.FindAnyObjectByType<RetryButton>();

            // The second click comes from the same player and must not count again. After 120
            // frames the label still reads 1 of 2, and the scene has not been reloaded.
            GameScene.Click(retry.gameObject);
            GameScene.Click(retry.gameObject);
            EngineLoop.RunFrames(120);
            Assert.Equal("Try Again (1/2)", retry.GetComponentInChildren<TMP_Text>().text);
            Assert.Same(scene, GameManager.Instance);
        }

        [Fact]
        public void A_player_who_joins_after_the_game_is_over_joins_dead()
        {
            NetworkRunner host = StartHost();
            PlayerActor hostPlayer = GameManager.Players.GetPlayer(host.LocalPlayer);
            // With the only player dead, the hosted game is over before anyone else joins.
            Request(hostPlayer, LifeState.Dead);
            Assert.Equal(GameState.GameOver, State);

            JoinAsClient();
            EngineLoop.RunFrames(2);
            Assert.Equal(LifeState.Dead, GameManager.LocalPlayer.LifeStatus.LifeState);
            // The local player is now the newly joined one, and it must start out dead.
            Assert.NotSame(hostPlayer, GameManager.LocalPlayer);
        }

        /// <summary>
        /// Boots and hosts under the fixed session name that JoinAsClient also uses; the two
        /// helpers only work together while they share it.
        /// </summary>
        private static NetworkRunner StartHost()
        {
            GameScene.Boot();
            return GameScene.HostElsewhere("RTY234");
        }

        private static void JoinAsClient() => GameScene.JoinAsClient("RTY234");

        [Fact]
        public void The_demo_ends_once_the_builds_number_of_rituals_is_completed()
        {
            GameScene.StartSinglePlayer();
            var panel = Object.FindAnyObjectByType<DemoFinishedPanel>();
            var ritual = Resources.Load<RitualConfiguration>("Rituals/RitualBreadOffering");

            // Completes one ritual fewer than the build asks for. For example, with 3 to play the
            // loop runs for i = 1 and 2, so two rituals are completed and the panel stays closed
            // until the third.
            for (int i = 1; i < BuildSettings.Current.NumberOfRitualsToPlay; i++)
            {
                GameManager.Ritual.CompleteRitual(ritual, Gods.GoldenFreye);
                EngineLoop.RunFrames(2);
            }

            Assert.False(panel.IsOpen);
            GameManager.Ritual.CompleteRitual(ritual, Gods.GoldenFreye);
            // 70 frames after the final ritual the panel is open, the run is no longer busy and
            // character controls are off.
            EngineLoop.RunFrames(70);
            Assert.True(panel.IsOpen);
            Assert.False(GameManager.ActiveRunData.IsBusy);
            Assert.False(GameManager.Input.IsCharacterControlsEnabled);
        }

        [Fact]
        public void Under_the_hallway_fire_wrath_the_open_grill_sets_the_hallway_ablaze_and_it_kills()
        {
            StartRitual();
            PlayerActor player = GameManager.LocalPlayer;
            Transform hallway = Object.FindAnyObjectByType<RitualFireHallway>().transform;
            // Stands the player in the hallway and waits 120 frames: with the grill open but no
            // wrath, the player must stay alive.
            player.SetPosition(hallway.position);
            EngineLoop.RunFrames(120);
            Assert.True(GameManager.Grill.IsOpen);
            Assert.Equal(LifeState.Alive, player.LifeStatus.LifeState);

            // Granting the wrath lights the hallway's Trap/Fire within 45 frames. The player
            // survives that moment but dies within 30 more.
            GameManager.Rewards.GrantReward(Resources.Load<RitualRewardConfiguration>("Rituals/WrathHallwayFire"));
            EngineLoop.RunFrames(45);
            Assert.True(hallway.Find("Trap/Fire").gameObject.activeSelf);
            Assert.Equal(LifeState.Alive, player.LifeStatus.LifeState);
            Assert.True(EngineLoop.RunUntil(() => player.LifeStatus.LifeState == LifeState.Dead, 30));
        }

        /// <summary>
        /// Starts a single-player run and, once it waits for a ritual to be selected, moves it on to a running ritual.
        /// </summary>
        private static void StartRitual()
        {
            GameScene.StartSinglePlayer();
            Assert.True(EngineLoop.RunUntil(() => State == GameState.WaitingForPlayersToSelectRitual, 60));
            SetState(GameState.RitualInProgress);
        }

        private static void StartRitualWithEmptyGrill()
        {
            // Subscribes before running the console command, so the event published when the grill
            // empties is captured.
            StartRitual();
            var published = new List<NetworkedEventConfig>();
            GameManager.NetworkedEvents.OnEventPublished += published.Add;
            QuantumConsoleProcessor.InvokeCommand("grillempty");
            EngineLoop.RunFrames(2);
            Assert.True(GameManager.Grill.Fuel.IsEmpty);
            Assert.Contains(Resources.Load<NetworkedEventConfig>("GrillEmptySingleplayer"), published);
        }

        /// <summary>
        /// Asks for the state with the player's own network object as the source, then runs three
        /// frames so the change has been applied before callers assert.
        /// </summary>
        private static void Request(PlayerActor player, LifeState state)
        {
            player.LifeStatus.RequestLifeStateChange(player.Object, state);
            EngineLoop.RunFrames(3);
        }

        /// <summary>
        /// Reads the current state from the live GameManager's state manager at each use.
        /// </summary>
        private static GameState State => GameManager.Instance.GameStateManager.CurrentGameState.Value;

        /// <summary>
        /// Moves the state machine and runs two frames so components reacting to the change have
        /// done so.
        /// </summary>
        private static void SetState(GameState state)
        {
            GameManager.Instance.GameStateManager.UpdateGameState(state);
            EngineLoop.RunFrames(2);
        }
    }
}
