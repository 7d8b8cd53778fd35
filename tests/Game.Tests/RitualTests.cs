/*
 * Drives the game frame by frame through the GameScene and EngineLoop helpers to check the ritual
 * cycle end to end: voting at a god's statue, bringing offerings and money, the ceremony, rewards
 * and wraths, and the god events that come from the second ritual on. The start helpers build on
 * each other: StartSelection opens a single-player game at ritual selection, StartRitual adds a
 * vote, StartCeremony adds GatherForTheCeremony, and StartSecondRitual uses the debug start. Every
 * test begins with one of these helpers, then reads state from the GameManager singletons. Waits
 * go through EngineLoop.RunUntil with a frame budget, so a timing change can turn a passing wait
 * into a timeout.
 */
using System.Collections.Generic;
using System.Linq;
using Bralezo.Scripts;
using Bralezo.Scripts.Audio;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.CharacterController.Abilities.Emote;
using Bralezo.Scripts.Environment;
using Bralezo.Scripts.Gameplay;
using Bralezo.Scripts.Gameplay.GameEvents;
using Bralezo.Scripts.Gameplay.Health;
using Bralezo.Scripts.Gameplay.Inventory;
using Bralezo.Scripts.Gameplay.GrillDomain;
using Bralezo.Scripts.Gameplay.Rituals;
using Bralezo.Scripts.Gameplay.Rituals.GodEvents;
using Bralezo.Scripts.Gameplay.Rituals.GodEvents.Ghost;
using Bralezo.Scripts.Gameplay.Rituals.GodEvents.UI;
using Bralezo.Scripts.Menus.Popups;
using Bralezo.Scripts.Menus.Popups.Implementations;
using Bralezo.Scripts.Menus.Popups.Implementations.AchievementPopup;
using GodspearP.UIElements;
using QFSW.QC;
using Bralezo.Scripts.Rituals.GodEvents.Meteors;
using Bralezo.Scripts.Utils;
using DistantLands.Cozy;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.VFX;
using Xunit;
using Assert = Xunit.Assert;
using Object = UnityEngine.Object;
using GameState = Bralezo.Scripts.GameStateManager.GameState;

namespace Game.Tests
{
    public class RitualTests
    {
        /// <summary>
        /// Reads the networked game state's current value on each access, so a check made after
        /// frames have run sees the latest state rather than a copy taken earlier.
        /// </summary>
        private static GameState State => GameManager.Instance.GameStateManager.CurrentGameState.Value;

        /// <summary>
        /// Resolves a scene path to a world position. Tests use it both as a teleport target and as
        /// a reference point for spawn and distance checks.
        /// </summary>
        private static Vector3 At(string path) => GameScene.Find(path).transform.position;

        /// <summary>
        /// Teleports the local player. This is how tests step into and out of statue circles, the
        /// ritual room and the outside area.
        /// </summary>
        private static void MoveTo(string path) => GameManager.LocalPlayer.SetPosition(At(path));

        /// <summary>
        /// Starts a single-player game and waits for the ritual selection.
        /// </summary>
        private static void StartSelection()
        {
            GameScene.StartSinglePlayer();
            GameScene.SkipIntro();
            // The failure message joins the errors the scene has logged, so a timed-out wait shows
            // what went wrong instead of only "false".
            Assert.True(EngineLoop.RunUntil(() => State == GameState.RitualSelection, 300), string.Join("\n", GameScene.Errors));
        }

        /// <summary>
        /// Votes for the god by standing in its circle and waits until its ritual is in progress.
        /// </summary>
        private static void StartRitual(Gods god = Gods.GoldenFreye)
        {
            StartSelection();
            // The statue path comes from the enum name: Gods.GoldenFreye gives
            // "Rituals/StatueGoldenFreye". Standing there puts the single player in that god's
            // circle, which casts the vote.
            MoveTo("Rituals/Statue" + god);
            // The 600-frame budget has to cover the whole vote countdown before the ritual starts.
            Assert.True(EngineLoop.RunUntil(() => State == GameState.RitualInProgress, 600), string.Join("\n", GameScene.Errors));
        }

        /// <summary>
        /// Loads the prefab named "Rituals/" + item + "Item", so "Bread" loads "Rituals/BreadItem",
        /// and spawns count copies at the same point through the network runner. A count of zero
        /// spawns nothing. The default place is the drop zone, where offerings count toward the
        /// ritual.
        /// </summary>
        private static void SpawnOffering(string item, int count, string place = "Rituals/DropZone")
        {
            var prefab = Resources.Load<GameObject>("Rituals/" + item + "Item");
            for (int i = 0; i < count; i++)
            {
                GameManager.Runner.Spawn(prefab, At(place), Quaternion.identity);
            }
        }

        [Fact]
        public void Standing_in_a_gods_circle_counts_down_and_starts_that_gods_ritual()
        {
            StartSelection();
            var events = new List<string>();
            // The subscription is made after selection is reached, so only events published from
            // the vote onward are recorded.
            GameManager.NetworkedEvents.OnEventPublished += config => events.Add(config.Key);

            MoveTo("Rituals/StatueGourdOnRamsEye");
            // Thirty frames let the vote text update. With one player standing in one circle, it
            // reads 1 of 1.
            EngineLoop.RunFrames(30);
            Assert.Equal("[1/1] players have selected a ritual.", GameScene.Find("Rituals/VoteText").GetComponent<TMP_Text>().text);
            Assert.True(EngineLoop.RunUntil(() => State == GameState.RitualInProgress, 600));

            Assert.Equal(Gods.GourdOnRamsEye, GameManager.God.CurrentGod.Value);
            Assert.Equal(1, GameManager.Ritual.CurrentRitualNumber);
            // Checks reference identity: the active ritual must be the same configuration object
            // that was offered for the chosen god, not an equal copy.
            Assert.Same(GameManager.Ritual.RitualGodPairs.Value[Gods.GourdOnRamsEye].Ritual, GameManager.Ritual.ActiveRuntimeRitual.Value.Ritual);
            // Only the first six keys are compared, in order: five countdown steps from 5 down to
            // 1, then RitualSelected. OpenRestaurant may come anywhere afterwards.
            Assert.Equal(new[] { "Countdown5", "Countdown4", "Countdown3", "Countdown2", "Countdown1", "RitualSelected" }, events.Take(6));
            Assert.Contains("OpenRestaurant", events);
            GameScene.AssertNoErrors();
        }

        /// <summary>
        /// The gods whose statue starts a voice line while the frames run after the act.
        /// </summary>
        private static Gods[] GodsSpeaking(System.Action act, int frames)
        {
            // Reads the FMOD event instance held by the sound component on a statue's circle. A
            // different instance after the frames means a new voice line was started there.
            FMOD.Studio.EventInstance Line(Gods god) => GameScene.Find($"Rituals/Statue{god}/Circle").GetComponent<BaseSoundEvent>().EventInstance;
            // Takes a snapshot for every possible god before the action runs, so the later
            // comparison can tell which statues started something new.
            var before = GodUtils.PossibleGods.ToDictionary(god => god, Line);
            act();
            EngineLoop.RunFrames(frames);
            // Returns the gods whose instance no longer equals the snapshot, in PossibleGods
            // order. An empty array means no statue spoke during the frames.
            return GodUtils.PossibleGods.Where(god => !Line(god).Equals(before[god])).ToArray();
        }

        [Fact]
        public void Leaving_the_circle_before_the_countdown_ends_keeps_the_vote_open()
        {
            StartSelection();
            // The god answers a vote and its taking back; no god calls while a player is choosing.
            Assert.Equal(new[] { Gods.AllSeeingRibEye }, GodsSpeaking(() => MoveTo("Rituals/StatueAllSeeingRibEye"), 60));
            Assert.Empty(GodsSpeaking(() => { }, 180));
            Assert.Equal(new[] { Gods.AllSeeingRibEye }, GodsSpeaking(() => MoveTo("SpawnPoint"), 60));
            // With nobody in a circle past the quiet wait, a god calls.
            Assert.Single(GodsSpeaking(() => { }, 540));

            // After all of this the vote is still open and the count is back to zero, because the
            // player left before the countdown finished.
            Assert.Equal(GameState.RitualSelection, State);
            Assert.Equal("[0/1] players have selected a ritual.", GameScene.Find("Rituals/VoteText").GetComponent<TMP_Text>().text);
            GameScene.AssertNoErrors();
        }

        [Fact]
        public void Each_god_offers_a_ritual_reward_and_wrath_and_the_chosen_ritual_asks_for_offerings_and_money()
        {
            StartRitual(Gods.GoldenFreye);

            // Every possible god must offer a ritual and a reward. In this setup each god's wrath
            // is the hallway fire.
            foreach (Gods god in GodUtils.PossibleGods)
            {
                RuntimeRitual offer = GameManager.Ritual.RitualGodPairs.Value[god];
                Assert.NotNull(offer.Ritual);
                Assert.NotNull(offer.Reward);
                Assert.Equal("WrathHallwayFire", offer.Wrath.ReadableId);
                // The god's statue shows what a vote for it offers.
                Transform popup = GameScene.Find($"Rituals/Statue{god}/Popup").transform;
                // Comparing tuples checks the ritual name, the reward text and the wrath text
                // against the popup's three labels in one assertion.
                Assert.Equal((offer.Ritual.RitualName, offer.Reward.RewardDescription, offer.Wrath.RewardDescription),
                    (GameScene.Text(popup, "RitualName"), GameScene.Text(popup, "Reward/Text"), GameScene.Text(popup, "Wrath/Text")));
            }

            RuntimeRitual ritual = GameManager.Ritual.ActiveRuntimeRitual.Value;
            // With one player on ritual 1, GoldenFreye's Bread Offering asks for exactly one Bread
            // and 1 money.
            Assert.Equal("Bread Offering", ritual.Ritual.RitualName);
            Assert.Equal(new[] { ("Bread", 1) }, ritual.ComputedRequirements.Select(r => (r.ItemData.Name, r.Amount)));
            Assert.Equal(1, ritual.MoneyRequired);
            GameScene.AssertNoErrors();
        }

        [Fact]
        public void Offerings_scale_with_the_difficulty_player_count_and_money_with_the_ritual_number()
        {
            StartSelection();
            // The difficulty player count is set before voting, so the requirements computed when
            // the ritual starts use it. Bread goes from 1 at a count of one to 3 at a count of
            // three.
            GameManager.DifficultyPlayerCount.Set(3);
            MoveTo("Rituals/StatueGoldenFreye");
            Assert.True(EngineLoop.RunUntil(() => State == GameState.RitualInProgress, 600));
            Assert.Equal(3, GameManager.Ritual.ActiveRuntimeRitual.Value.ComputedRequirements.Single().Amount);

            var eyes = Resources.Load<RitualConfiguration>("Rituals/RitualEyeOffering");
            // Jumps straight to ritual number three with the eye offering configuration. The wait
            // below confirms the ritual number reads 3 before the requirements are read.
            GameManager.Ritual.DebugStartRitual(3, Gods.GoldenFreye, eyes);
            Assert.True(EngineLoop.RunUntil(() => GameManager.Ritual.CurrentRitualNumber == 3, 120));

            RuntimeRitual ritual = GameManager.Ritual.ActiveRuntimeRitual.Value;
            Assert.Same(eyes, ritual.Ritual);
            // At ritual 3 with a count of three, the ritual asks for Eye 3 and Bread 2, listed in
            // that order, and money rises to 5 from the 1 seen at ritual 1.
            Assert.Equal(new[] { ("Eye", 3), ("Bread", 2) }, ritual.ComputedRequirements.Select(r => (r.ItemData.Name, r.Amount)));
            Assert.Equal(5, ritual.MoneyRequired);
        }

        /// <summary>
        /// Starts the god's ritual and gathers for its ceremony.
        /// </summary>
        private static void StartCeremony(Gods god = Gods.GoldenFreye)
        {
            StartRitual(god);
            GatherForTheCeremony();
        }

        /// <summary>
        /// Brings the ritual's one bread and its money, then gathers in the ritual room.
        /// </summary>
        private static void GatherForTheCeremony()
        {
            // The player first leaves for the spawn point so that the drop zone and grill are
            // handled from outside the ritual room.
            MoveTo("SpawnPoint");
            SpawnOffering("Bread", 1);
            // Fills the grill's money input using the grill's own position. Another test shows
            // this supplies the one unit of money the first ritual needs.
            GameScene.Find("Grill/MoneyInput").GetComponent<GrillMoneyInputTrigger>().RequestFillWithMoney(At("Grill"));
            // Ten frames let the bread and the money register before the player walks into the
            // ritual room.
            EngineLoop.RunFrames(10);
            MoveTo("Rituals/RitualRoom");
            // The failure message is the state actually reached, which shows which step of the
            // gathering did not happen.
            Assert.True(EngineLoop.RunUntil(() => State == GameState.RitualReadyToComplete, 120), State.ToString());
        }

        [Fact]
        public void Dancing_the_ghosts_emote_in_its_circle_completes_the_ritual_and_grants_its_reward()
        {
            StartCeremony();
            RuntimeRitual ritual = GameManager.Ritual.ActiveRuntimeRitual.Value;
            var published = new List<string>();
            GameManager.NetworkedEvents.OnEventPublished += config => published.Add(config.Key);
            EngineLoop.RunFrames(5);
            // Once the ceremony starts, the offered Bread is consumed, so no active Bread item is
            // left, and the blood tornado completion effect is present.
            Assert.DoesNotContain(GameManager.Items.ActiveItems, item => item.Data.Name == "Bread");
            Assert.NotNull(Object.FindAnyObjectByType<RitualCompletionEffectBloodTornado>());

            // Only the dance ghost assigned to a player shows its name indicator. Single fails if
            // no ghost shows one, or if more than one does.
            GameObject ghost = Object.FindObjectsByType<RitualDanceGhost>().Select(g => g.gameObject)
                .Single(g => g.transform.Find("Indicator/Name").gameObject.activeSelf);
            Assert.Equal(GameManager.LocalPlayer.PlayerName, ghost.transform.Find("Indicator/Name").GetComponent<TMP_Text>().text);
            GameManager.LocalPlayer.SetPosition(ghost.transform.position);
            var emotes = GameManager.LocalPlayer.GetComponent<ActorEmoteAbility>();
            // Holding emote 2 for 240 frames leaves the state at ready-to-complete, so the wrong
            // emote does not finish the ritual. Emote 1 then completes it within 600 frames.
            emotes.SetEmoteInput(2);
            EngineLoop.RunFrames(240);
            Assert.Equal(GameState.RitualReadyToComplete, State);
            emotes.SetEmoteInput(1);
            Assert.True(EngineLoop.RunUntil(() => State == GameState.RitualCompleted, 600), State.ToString());

            // Assert.True is used here with the scene errors as its message, so a failed count
            // lists the logged errors.
            Assert.True(1 == GameManager.Ritual.CompletedRitualsCount, string.Join("\n", GameScene.Errors));
            // Three frames pass before reading the god's progress and its statue's orbs.
            EngineLoop.RunFrames(3);
            Assert.Equal(1, GameManager.God.GetGodProgress(Gods.GoldenFreye).RitualsCompleted);
            // The god's statue lights an orb for each ritual completed for it.
            var orbs = GameScene.Find("Rituals/StatueGoldenFreye/Orbs/Effect").GetComponent<VisualEffect>();
            // GoldenFreye's orb effect is active with an Orb Count of 1, while the statue of a god
            // with no completed ritual keeps its effect inactive.
            Assert.Equal((true, 1), (orbs.gameObject.activeSelf, orbs.GetInt(Shader.PropertyToID("Orb Count"))));
            Assert.False(GameScene.Find("Rituals/StatueGourdOnRamsEye/Orbs/Effect").activeSelf);
            Assert.Contains(ritual.Reward, GameManager.Rewards.GrantedRewards);
            var popup = Object.FindAnyObjectByType<RewardGrantedPopup>(FindObjectsInactive.Include);
            var description = popup.transform.Find("Background/Description").GetComponent<TMP_Text>();
            // The popup must be open and showing the reward's granted message. The failure message
            // is whatever text it showed instead.
            Assert.True(EngineLoop.RunUntil(() => popup.IsOpen && description.text == ritual.Reward.RewardGrantedMessage, 1200), description.text);
            // After completion the game returns to ritual selection.
            Assert.True(EngineLoop.RunUntil(() => State == GameState.RitualSelection, 300));
            EngineLoop.RunFrames(5);
            // Each key must be published exactly once, so a duplicate RitualCompleted or
            // ChooseYourRitual event fails the test.
            Assert.Equal(1, published.Count(key => key == "RitualCompleted"));
            Assert.Equal(1, published.Count(key => key == "ChooseYourRitual"));
            // After one completion, GoldenFreye's statue popup reads "Ritual 1 of 10".
            Assert.Equal("Ritual 1 of 10", GameScene.Text(GameScene.Find("Rituals/StatueGoldenFreye/Popup").transform, "Count"));
            GameScene.AssertNoErrors();
        }

        /// <summary>
        /// A shortcut for the reward popup. Rewards, wraths and punishments all show in it, each
        /// with a different title.
        /// </summary>
        private static bool PopupShows(string title, string message) => PopupShows<RewardGrantedPopup>(title, message);

        /// <summary>
        /// Runs frames until the popup opens with the title and message.
        /// </summary>
        private static bool PopupShows<T>(string title, string message) where T : BasePopup
        {
            // FindObjectsInactive.Include also finds the popup while its object is inactive, so
            // the lookup works before the popup opens.
            var popup = Object.FindAnyObjectByType<T>(FindObjectsInactive.Include);
            // Retries every frame for up to 1200 frames. A null message skips the description
            // check, so only the title has to match. The labels are looked up under Background.
            return EngineLoop.RunUntil(() => popup.IsOpen && popup.transform.Find("Background/Title").GetComponent<TMP_Text>().text == title
                && (message == null || popup.transform.Find("Background/Description").GetComponent<TMP_Text>().text == message), 1200);
        }

        [Fact]
        public void The_wrath_falls_when_the_ritual_starts_and_rewards_spawn_items_and_change_game_values()
        {
            StartRitual();
            RitualRewardConfiguration wrath = GameManager.Ritual.ActiveRuntimeRitual.Value.Wrath;
            // The wrath is granted as soon as the ritual starts, before any offering, and its
            // popup is titled "Wrath".
            Assert.Contains(wrath, GameManager.Rewards.GrantedRewards);
            Assert.True(PopupShows("Wrath", wrath.RewardGrantedMessage));
            // A configuration is recorded once as granted, even one that holds no rewards.
            var empty = ScriptableObject.CreateInstance<RitualRewardConfiguration>();
            GameManager.Rewards.GrantReward(empty);
            Assert.Contains(empty, GameManager.Rewards.GrantedRewards);

            var bread = Resources.Load<RitualRewardConfiguration>("Rituals/RewardBread");
            // This path publishes a GrantRewardEvent carrying a god and a spawn position, while
            // the next line calls GrantReward directly without a position.
            new GrantRewardEvent { Reward = bread, God = Gods.GoldenFreye, Position = At("Rituals/RewardSpawnPoint") }.Publish();
            GameManager.Rewards.GrantReward(Resources.Load<RitualRewardConfiguration>("Rituals/RewardSlowerBurn"));
            EngineLoop.RunFrames(5);

            // Only Bread within one unit of the reward spawn point is counted, so items from
            // elsewhere do not affect the count. The bread reward must have put exactly two there.
            Assert.Equal(2, GameManager.Items.ActiveItems.Count(item => item.Data.Name == "Bread" && Vector3.Distance(item.transform.position, At("Rituals/RewardSpawnPoint")) < 1f));
            // After the slower-burn reward, the shared money burn rate reads 0.8, checked to three
            // decimals.
            Assert.Equal(0.8f, GameManager.Settings.SharedGameValues.MoneyBurnRate.Value, 3);
            Assert.True(PopupShows("Reward", bread.RewardGrantedMessage));
            GameScene.AssertNoErrors();
        }

        [Fact]
        public void The_chosen_god_tints_the_offerings_and_a_big_god_appears_through_its_rift_greets_and_leaves()
        {
            StartRitual(Gods.GourdOnRamsEye);
            var colors = Resources.Load<GodColorSetScriptableObject>("Rituals/GodColors").GodColors;
            var tint = new MaterialPropertyBlock();
            GameScene.Find("Rituals/DropZone/Visual").GetComponent<Renderer>().GetPropertyBlock(tint);
            // The drop zone's renderer carries the chosen god's colour in its _Color property
            // block entry. The cast makes both sides Color values for the comparison.
            Assert.Equal((Color)colors[Gods.GourdOnRamsEye], tint.Colors[Shader.PropertyToID("_Color")]);

            GameObject god = GameScene.Find("Rituals/BigGods/AllSeeingRibEye/God");
            Assert.False(god.activeSelf);
            // Activating a big god shows its object within 90 frames and starts its voice line.
            GameManager.God.BigGodsManager.ActivateGod(Gods.AllSeeingRibEye, 1f);
            EngineLoop.RunFrames(90);
            Assert.True(god.activeSelf);
            Assert.True(GameScene.Find("Rituals/BigGods/AllSeeingRibEye").GetComponent<GodVoiceLinePlayer>().IsVoiceLinePlaying);

            // Deactivating with the CurseFinished reason hides the god within 600 frames.
            GameManager.God.BigGodsManager.DeactivateGod(Gods.AllSeeingRibEye, BigGodsManager.GodDeactivationReason.CurseFinished);
            Assert.True(EngineLoop.RunUntil(() => !god.activeSelf, 600));
            GameScene.AssertNoErrors();
        }

        /// <summary>
        /// Which of the ritual room door's sounds plays since the last call: the door's "Open" or "Close".
        /// </summary>
        private static string DoorMoved()
        {
            var open = GameScene.Find("Rituals/Door/OpenSound").GetComponent<BaseSoundEvent>();
            var close = GameScene.Find("Rituals/Door/CloseSound").GetComponent<BaseSoundEvent>();
            // Maps the two playing flags to one word: both sounds playing gives "Both", only the
            // open sound gives "Open", only the close sound gives "Close", and neither gives
            // "None".
            string moved = open.IsPlaying() ? close.IsPlaying() ? "Both" : "Open" : close.IsPlaying() ? "Close" : "None";
            // Stopping both sounds means the next call reports only sounds started after this one.
            open.Stop();
            close.Stop();
            return moved;
        }

        [Fact]
        public void The_ritual_room_closes_for_the_vote_the_ceremony_and_under_the_hallway_fire_wrath_and_opens_while_the_ritual_runs()
        {
            StartSelection();
            EngineLoop.RunFrames(90);
            // After 90 frames of the vote, the fire hallway's kill zone is active.
            Assert.True(GameScene.Find("FireHallway/KillZone").activeSelf);
            MoveTo("Rituals/StatueGoldenFreye");
            Assert.True(EngineLoop.RunUntil(() => State == GameState.RitualInProgress, 600));
            var hallwayFire = GameManager.Settings.SharedGameValues.ToggleHallwayFire;
            // Switching the hallway-fire value off while the ritual runs deactivates the kill zone
            // within 90 frames.
            hallwayFire.Set(false);
            EngineLoop.RunFrames(90);
            Assert.False(GameScene.Find("FireHallway/KillZone").activeSelf);

            // This call's result is ignored. It only clears any door sound already playing, so the
            // next checks see fresh movements.
            DoorMoved();
            // No frames run between setting the value and reading the sound, so the door must
            // react within the same call: closing when the fire turns on, opening when it turns
            // off.
            hallwayFire.Set(true);
            Assert.Equal("Close", DoorMoved());
            hallwayFire.Set(false);
            Assert.Equal("Open", DoorMoved());

            GatherForTheCeremony();
            // Gathering for the ceremony closes the door again.
            Assert.Equal("Close", DoorMoved());
        }

        [Fact]
        public void An_ingredient_first_seen_during_a_ritual_is_announced_as_discovered_once()
        {
            StartSelection();
            // The Eye is spawned before the Bread ritual starts, and no discovery popup opens for
            // it within 300 frames.
            SpawnOffering("Eye", 1);
            MoveTo("Rituals/StatueGoldenFreye");
            Assert.True(EngineLoop.RunUntil(() => State == GameState.RitualInProgress, 600));
            var popup = Object.FindAnyObjectByType<AchievementPopup>(FindObjectsInactive.Include);
            var description = popup.transform.Find("Description").GetComponent<TMP_Text>();
            Assert.False(EngineLoop.RunUntil(() => popup.IsOpen, 300));

            // The first Bread during the ritual opens the popup with title "Ingredient Discovered"
            // and description "Bread". A second Bread, after the popup closes, opens nothing.
            SpawnOffering("Bread", 1);
            Assert.True(EngineLoop.RunUntil(() => popup.IsOpen, 300));
            Assert.Equal(("Ingredient Discovered", "Bread"), (popup.transform.Find("Title").GetComponent<TMP_Text>().text, description.text));
            Assert.True(EngineLoop.RunUntil(() => !popup.IsOpen, 600));
            SpawnOffering("Bread", 1);
            Assert.False(EngineLoop.RunUntil(() => popup.IsOpen, 300));
        }

        /// <summary>
        /// A shortcut to the god event manager, read fresh on each use.
        /// </summary>
        private static GodEventManager GodEvents => GameManager.God.GodEvents;

        /// <summary>
        /// Starts the second ritual, as the tester's start command does, with the player outside.
        /// </summary>
        private static void StartSecondRitual()
        {
            StartSelection();
            // No configuration is passed here, unlike the ritual-3 call in an earlier test. Moving
            // to the spawn point afterwards leaves the player outside, where god events can start.
            GameManager.Ritual.DebugStartRitual(2, Gods.GoldenFreye);
            Assert.True(EngineLoop.RunUntil(() => State == GameState.RitualInProgress, 300));
            Assert.Equal(2, GameManager.Ritual.CurrentRitualNumber);
            MoveTo("SpawnPoint");
        }

        [Fact]
        public void From_the_second_ritual_a_god_event_comes_after_its_delay_and_runs_its_intro()
        {
            StartSecondRitual();
            // No event within the first 590 frames, then one within the following 700 frames,
            // which brackets the event's start delay.
            Assert.False(EngineLoop.RunUntil(() => GodEvents.IsGodEventBusy, 590));
            Assert.True(EngineLoop.RunUntil(() => GodEvents.IsGodEventBusy, 700));

            RuntimeGodEvent godEvent = GodEvents.ActiveGodEvents.Single();
            Assert.Equal(RuntimeGodEventState.Intro, godEvent.State);
            Assert.NotEqual(Gods.None, godEvent.God);
            // Passing null as the message checks only the popup's title against the event's
            // configured title.
            Assert.True(PopupShows<GodEventPopUp>(godEvent.EventConfiguration.Title, null));
            Assert.True(EngineLoop.RunUntil(() => godEvent.State == RuntimeGodEventState.Running, 300));
            // Once the event is running, its god's big god object is shown.
            Assert.True(GameScene.Find("Rituals/BigGods/" + godEvent.God + "/God").activeSelf);
            // The HUD lists the running event in its god's colour, with the time left to complete it.
            EngineLoop.RunFrames(60);
            // Assert.Single both checks that exactly one control is listed and returns it.
            GodEventControl shown = Assert.Single(GameScene.Find("Hud/GodEvents").GetComponentsInChildren<GodEventControl>());
            Assert.Equal((Color)Resources.Load<GodColorSetScriptableObject>("Rituals/GodColors").GodColors[godEvent.God], shown.GetComponent<Image>().color);
            // The timer fill must match the event's normalized remaining time to two decimals.
            Assert.Equal(godEvent.Timer.NormalizedRemaining(GameManager.Runner), shown.transform.Find("Timer/Fill").GetComponent<Image>().fillAmount, 2);
            GameScene.AssertNoErrors();
        }

        [Fact]
        public void No_god_event_comes_while_every_player_is_in_a_safe_room_and_one_comes_as_soon_as_a_player_steps_outside()
        {
            StartSecondRitual();
            MoveTo("Rituals/RitualRoom");
            // While the only player is in the ritual room, no event starts for 1500 frames.
            // Stepping out starts one within 60 frames.
            Assert.False(EngineLoop.RunUntil(() => GodEvents.IsGodEventBusy, 1500));
            MoveTo("SpawnPoint");
            Assert.True(EngineLoop.RunUntil(() => GodEvents.IsGodEventBusy, 60));
        }

        /// <summary>
        /// Runs twice. "eventfinish" grants RewardGodEvent with the message "The god is pleased",
        /// and "eventfail" grants PunishmentGodEvent with "The god is displeased".
        /// </summary>
        [Theory]
        [InlineData("eventfinish", "Reward", "The god is pleased")]
        [InlineData("eventfail", "Punishment", "The god is displeased")]
        public void A_god_events_outro_grants_the_reward_or_punishment_shows_its_message_and_ends_the_event(string command, string rewardType, string message)
        {
            StartSecondRitual();
            // The console command takes the form "eventstart <event configuration> <god>".
            QuantumConsoleProcessor.InvokeCommand("eventstart GodEventFloatingItems AllSeeingRibEye");
            RuntimeGodEvent godEvent = GodEvents.ActiveGodEvents.Single();
            Assert.True(EngineLoop.RunUntil(() => godEvent.State == RuntimeGodEventState.Running, 600));

            QuantumConsoleProcessor.InvokeCommand(command + " AllSeeingRibEye");
            // Picks the reward or punishment resource that the reward popup should name.
            var reward = Resources.Load<RitualRewardConfiguration>(rewardType == "Reward" ? "Rituals/RewardGodEvent" : "Rituals/PunishmentGodEvent");
            Assert.True(PopupShows(rewardType, reward.RewardGrantedMessage));
            Assert.True(PopupShows<GodMessagePopup>(message, null));
            Assert.Contains(reward, GameManager.Rewards.GrantedRewards);
            // The event ends within 900 frames of its outcome.
            Assert.True(EngineLoop.RunUntil(() => !GodEvents.IsGodEventBusy, 900));
            GameScene.AssertNoErrors();
        }

        /// <summary>
        /// Launches the event for the god with the typed console command and waits until it runs.
        /// </summary>
        private static RuntimeGodEvent LaunchGodEvent(string eventName, Gods god = Gods.AllSeeingRibEye)
        {
            // For example, LaunchGodEvent("GodEventMist") issues "eventstart GodEventMist
            // AllSeeingRibEye".
            QuantumConsoleProcessor.InvokeCommand($"eventstart {eventName} {god}");
            // Single with the god filter throws if the command started no event for that god, or
            // if more than one event belongs to it.
            RuntimeGodEvent godEvent = GodEvents.ActiveGodEvents.Single(e => e.God == god);
            Assert.True(EngineLoop.RunUntil(() => godEvent.State == RuntimeGodEventState.Running, 600));
            // The extra 60 frames let a running event apply its effects before callers check them.
            EngineLoop.RunFrames(60);
            return godEvent;
        }

        /// <summary>
        /// Ends the god's event as the tester's finish command does and waits until it is gone.
        /// </summary>
        private static void FinishGodEvent(Gods god = Gods.AllSeeingRibEye)
        {
            QuantumConsoleProcessor.InvokeCommand($"eventfinish {god}");
            // Waits until no active event belongs to the god, not only until its state changes.
            Assert.True(EngineLoop.RunUntil(() => GodEvents.ActiveGodEvents.All(e => e.God != god), 900));
        }

        [Fact]
        public void The_mist_curse_wraps_the_player_in_the_gods_mist_while_it_runs()
        {
            StartSecondRitual();
            // The fog is a child of the local player and stays inactive until the mist event runs.
            GameObject fog = GameManager.LocalPlayer.transform.Find("Mist/Fog").gameObject;
            Assert.False(fog.activeSelf);

            LaunchGodEvent("GodEventMist");
            Assert.True(fog.activeSelf);
            var mist = new MaterialPropertyBlock();
            fog.GetComponentInChildren<Renderer>().GetPropertyBlock(mist);
            // While the mist runs, the fog is fully opaque (_GeneralAlpha 1) and tinted with
            // AllSeeingRibEye's colour.
            Assert.Equal(1f, mist.GetFloat(Shader.PropertyToID("_GeneralAlpha")));
            Assert.Equal((Color)Resources.Load<GodColorSetScriptableObject>("Rituals/GodColors").GodColors[Gods.AllSeeingRibEye], mist.Colors[Shader.PropertyToID("_Color")]);

            FinishGodEvent();
            Assert.False(fog.activeSelf);
            GameScene.AssertNoErrors();
        }

        [Fact]
        public void The_helium_curse_raises_every_players_voice_and_swells_their_heads_while_it_runs()
        {
            StartSecondRitual();
            PlayerActor player = GameManager.LocalPlayer;
            LaunchGodEvent("GodEventHelium");
            // During helium, the voice pitch and the head's vertical scale are both 1.5. Both
            // return to 1 once the event finishes.
            Assert.Equal(1.5f, player.VoiceSpeaker.Pitch, 3);
            Assert.Equal(1.5f, player.transform.Find("Head").localScale.y, 3);

            FinishGodEvent();
            Assert.Equal(1f, player.VoiceSpeaker.Pitch, 3);
            Assert.Equal(1f, player.transform.Find("Head").localScale.y, 3);
            GameScene.AssertNoErrors();
        }

        [Fact]
        public void Meteors_rain_outside_the_ritual_room()
        {
            StartSecondRitual();
            LaunchGodEvent("GodEventMeteors");
            Assert.True(EngineLoop.RunUntil(() => Object.FindAnyObjectByType<FallingMeteor>() != null, 300));
            foreach (FallingMeteor meteor in Object.FindObjectsByType<FallingMeteor>())
            {
                // Every meteor present at that moment lies within 6 units of the Outside point.
                Assert.True(Vector3.Distance(At("Outside"), meteor.transform.position) <= 6f);
            }

            GameScene.AssertNoErrors();
        }

        [Fact]
        public void The_ghost_hunts_down_the_player_outside_and_stops_haunting_once_one_or_none_is_left()
        {
            StartSecondRitual();
            RuntimeGodEvent hunt = LaunchGodEvent("GodEventGhost");
            Assert.True(EngineLoop.RunUntil(() => Object.FindAnyObjectByType<GhostBrain>() != null, 300));
            GhostBrain ghost = Object.FindAnyObjectByType<GhostBrain>();
            Assert.True(ghost.IsHaunting);

            // In single player the ghost can kill the only player. The event then counts as
            // Succeeded within 60 frames and the ghost stops haunting.
            Assert.True(EngineLoop.RunUntil(() => GameManager.LocalPlayer.LifeStatus.LifeState == LifeState.Dead, 900));
            Assert.True(EngineLoop.RunUntil(() => hunt.State == RuntimeGodEventState.Succeeded, 60));
            Assert.False(ghost.IsHaunting);
            // Unity's overloaded == compares a destroyed object to null as true, so this waits for
            // the ghost to be destroyed.
            Assert.True(EngineLoop.RunUntil(() => ghost == null, 900));
            GameScene.AssertNoErrors();
        }

        [Fact]
        public void A_ghost_that_wandered_then_followed_the_player_leaves_them_be_back_in_the_ritual_room()
        {
            StartSecondRitual();
            MoveTo("Rituals/RitualRoom");
            LaunchGodEvent("GodEventGhost");
            Assert.True(EngineLoop.RunUntil(() => Object.FindAnyObjectByType<GhostBrain>() != null, 300));
            Transform ghost = Object.FindAnyObjectByType<GhostBrain>().transform;
            var player = GameManager.LocalPlayer;
            // With nobody outside, the ghost wanders to its search area.
            EngineLoop.RunFrames(60);

            // Outside, off the ghost's wandering path, until the ghost turns to follow.
            player.SetPosition(At("Outside") + new Vector3(6f, 0f, 0f));
            // The ghost passing x = 1 is taken as the sign that it turned to follow the player.
            Assert.True(EngineLoop.RunUntil(() => ghost.position.x > 1f, 300));
            // Back in the ritual room for 900 frames, the player stays alive.
            MoveTo("Rituals/RitualRoom");
            EngineLoop.RunFrames(900);

            Assert.Equal(LifeState.Alive, player.LifeStatus.LifeState);
            GameScene.AssertNoErrors();
        }

        [Fact]
        public void Items_float_while_the_floating_curse_runs_those_that_appear_too()
        {
            StartSecondRitual();
            // Items of several kinds are spawned before the event: a Bread offering, money, and a
            // cleaver at a fixed point. The Eye is spawned after the event starts, and every
            // active item must float, including it.
            SpawnOffering("Bread", 1);
            foreach (string prefab in new[] { "Restaurant/MoneyItem", "Items/CleaverItem" })
            {
                GameManager.Runner.Spawn(Resources.Load<GameObject>(prefab), new Vector3(3f, 0.5f, -3f));
            }

            LaunchGodEvent("GodEventFloatingItems");
            SpawnOffering("Eye", 1);
            EngineLoop.RunFrames(5);
            Assert.All(GameManager.Items.ActiveItems, item => Assert.True(item.GetComponent<ItemZeroGravityFloater>().IsFloating));

            FinishGodEvent();
            // Once the event finishes, no item floats any more.
            Assert.All(GameManager.Items.ActiveItems, item => Assert.False(item.GetComponent<ItemZeroGravityFloater>().IsFloating));
            GameScene.AssertNoErrors();
        }

        [Fact]
        public void The_ingredient_drop_challenge_opens_a_free_drop_area_and_the_required_item_in_it_wins_the_challenge()
        {
            StartSecondRitual();
            GameObject area = GameScene.Find("Rituals/EyeDropArea");
            // The eye drop area stays hidden until the ingredient drop challenge runs.
            Assert.False(area.activeSelf);
            RuntimeGodEvent challenge = LaunchGodEvent("GodEventIngredientDrop");
            Assert.True(area.activeSelf);

            // A second ingredient drop for another god is not added, so exactly one event stays
            // active.
            QuantumConsoleProcessor.InvokeCommand("eventstart GodEventIngredientDrop GourdOnRamsEye");
            Assert.Single(GodEvents.ActiveGodEvents);

            // A Bread dropped in the area leaves the challenge running. Only the required item
            // wins.
            SpawnOffering("Bread", 1, "Rituals/EyeDropArea");
            EngineLoop.RunFrames(30);
            Assert.Equal(RuntimeGodEventState.Running, challenge.State);
            var grants = new List<(RewardType, Vector3)>();
            // Records each granted reward's type and position, so the test can check where the win
            // reward spawns.
            GameEvent.AddListener<GrantRewardEvent>(grant => grants.Add((grant.RewardType, grant.Position)));
            SpawnOffering("Eye", 1, "Rituals/EyeDropArea");
            Assert.True(EngineLoop.RunUntil(() => grants.Count > 0, 60));
            Assert.Equal(RuntimeGodEventState.Succeeded, challenge.State);
            // Exactly one grant: a Reward at the drop area's position.
            Assert.Equal(new[] { (RewardType.Reward, area.transform.position) }, grants);
            Assert.True(EngineLoop.RunUntil(() => !GodEvents.IsGodEventBusy, 900));
            // The area is hidden again once the event is over.
            Assert.False(area.activeSelf);
            GameScene.AssertNoErrors();
        }

        [Fact]
        public void Two_ingredient_drop_challenges_started_together_do_not_share_the_one_drop_area()
        {
            StartSecondRitual();
            QuantumConsoleProcessor.InvokeCommand("eventstart GodEventIngredientDrop AllSeeingRibEye");
            // Both commands are issued without any frames between them, yet still only one event
            // is active.
            QuantumConsoleProcessor.InvokeCommand("eventstart GodEventIngredientDrop GourdOnRamsEye");

            Assert.Single(GodEvents.ActiveGodEvents);
            GameScene.AssertNoErrors();
        }

        [Fact]
        public void An_active_gods_weather_fades_in_with_its_event_and_back_out_after()
        {
            StartSecondRitual();
            // Holds the weather module's weighted profile list. Each check below reads its single
            // entry again.
            var weather = Object.FindAnyObjectByType<CozyWeatherModule>().ecosystem.weightedWeatherProfiles;
            Assert.Equal("WeatherCalm", weather.Single().profile.name);

            LaunchGodEvent("GodEventFloatingItems", Gods.GourdOnRamsEye);
            // One god's event gives that god's weather at weight 1. A second god's event at the
            // same time switches the entry to WeatherGods.
            Assert.Equal(("WeatherGourdOnRamsEye", 1f), (weather.Single().profile.name, weather.Single().weight));
            LaunchGodEvent("GodEventHelium", Gods.AllSeeingRibEye);
            Assert.Equal(("WeatherGods", 1f), (weather.Single().profile.name, weather.Single().weight));

            FinishGodEvent(Gods.GourdOnRamsEye);
            FinishGodEvent(Gods.AllSeeingRibEye);
            // Once both events finish, the weather is back to WeatherCalm at weight 1.
            Assert.Equal(("WeatherCalm", 1f), (weather.Single().profile.name, weather.Single().weight));
            GameScene.AssertNoErrors();
        }

        [Fact]
        public void Offerings_in_the_drop_zone_and_money_in_the_grill_send_the_players_to_the_ritual_room()
        {
            StartRitual();
            var messages = new List<string>();
            GameEvent.AddListener<ShowPopupMessageEvent>(shown => messages.Add(shown.PopupMessage.Title));
            MoveTo("SpawnPoint");
            Transform money = GameScene.Find("Hud/RequiredMoney").transform;
            // Before any money is supplied, the money HUD shows the "Burn Bills" hint, "0/1", and
            // a visible requirement.
            Assert.Equal(("Burn Bills", "0/1", true), (GameScene.Text(money, "Hint"), GameScene.Text(money, "Requirement/Amount"), money.Find("Requirement").gameObject.activeSelf));
            // Dropping the Bread makes only GoldenFreye's statue speak within 10 frames and shows
            // "One more offering". The state stays in progress because the money is still missing.
            Assert.Equal(new[] { Gods.GoldenFreye }, GodsSpeaking(() => SpawnOffering("Bread", 1), 10));
            Assert.Equal(new[] { "One more offering" }, messages);
            Assert.Equal(1, GameManager.Ritual.ActiveRuntimeRitual.Value.CurrentIngredients.Single().Amount);
            Assert.Equal(GameState.RitualInProgress, State);

            GameScene.Find("Grill/MoneyInput").GetComponent<GrillMoneyInputTrigger>().RequestFillWithMoney(At("Grill"));
            EngineLoop.RunFrames(10);

            Assert.Equal(1, GameManager.Ritual.ActiveRuntimeRitual.Value.MoneySupplied);
            // With the money supplied, the HUD reads "1/1" and hides the requirement. The state
            // moves to waiting for players, and a second message sends them to the ritual room.
            Assert.Equal(("1/1", false), (GameScene.Text(money, "Requirement/Amount"), money.Find("Requirement").gameObject.activeSelf));
            Assert.Equal(GameState.WaitingForPlayersToCompleteRitual, State);
            Assert.Equal(new[] { "One more offering", "Go to the ritual room" }, messages);
            GameScene.AssertNoErrors();
        }
    }
}
