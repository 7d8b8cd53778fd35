using System.Collections.Generic;
using System.Linq;
using Bralezo.Scripts;
using Bralezo.Scripts.Gameplay;
using Bralezo.Scripts.Gameplay.GameEvents;
using Bralezo.Scripts.Gameplay.GrillDomain;
using Bralezo.Scripts.Gameplay.Rituals;
using Bralezo.Scripts.Menus.Popups;
using Bralezo.Scripts.Utils;
using TMPro;
using UnityEngine;
using Xunit;
using Assert = Xunit.Assert;
using GameState = Bralezo.Scripts.GameStateManager.GameState;

namespace Game.Tests
{
    public class RitualTests
    {
        private static GameState State => GameManager.Instance.GameStateManager.CurrentGameState.Value;

        /// <summary>
        /// An object of the game scene by its path from one of the scene's roots.
        /// </summary>
        private static GameObject Find(string path) =>
            path.Contains('/') ? GameObject.Find(path.Split('/')[0]).transform.Find(path.Substring(path.IndexOf('/') + 1)).gameObject : GameObject.Find(path);

        private static Vector3 At(string path) => Find(path).transform.position;

        private static void AssertNoRitualErrors() =>
            Assert.DoesNotContain(GameScene.Errors, e => e.Contains("Ritual") || e.Contains("God") || e.Contains("Weather") || e.Contains("Reward"));

        private static void MoveTo(string path) => GameManager.LocalPlayer.SetPosition(At(path));

        /// <summary>
        /// Starts a single-player game and waits for the ritual selection.
        /// </summary>
        private static void StartSelection()
        {
            GameScene.StartSinglePlayer();
            Assert.True(EngineLoop.RunUntil(() => State == GameState.RitualSelection, 300), string.Join("\n", GameScene.Errors));
        }

        /// <summary>
        /// Votes for the god by standing in its circle and waits until its ritual is in progress.
        /// </summary>
        private static void StartRitual(Gods god = Gods.GoldenFreye)
        {
            StartSelection();
            MoveTo("Rituals/Statue" + god);
            Assert.True(EngineLoop.RunUntil(() => State == GameState.RitualInProgress, 600), string.Join("\n", GameScene.Errors));
        }

        private static void SpawnOffering(string item, int count)
        {
            var prefab = Resources.Load<GameObject>("Rituals/" + item + "Item");
            for (int i = 0; i < count; i++)
            {
                GameManager.Runner.Spawn(prefab, At("Rituals/DropZone"), Quaternion.identity);
            }
        }

        [Fact]
        public void Standing_in_a_gods_circle_counts_down_and_starts_that_gods_ritual()
        {
            StartSelection();
            var events = new List<string>();
            GameManager.NetworkedEvents.OnEventPublished += config => events.Add(config.Key);

            MoveTo("Rituals/StatueGourdOnRamsEye");
            EngineLoop.RunFrames(30);
            Assert.Equal("[1/1] players have selected a ritual.", Find("Rituals/VoteText").GetComponent<TMP_Text>().text);
            Assert.True(EngineLoop.RunUntil(() => State == GameState.RitualInProgress, 600));

            Assert.Equal(Gods.GourdOnRamsEye, GameManager.God.CurrentGod.Value);
            Assert.Equal(1, GameManager.Ritual.CurrentRitualNumber);
            Assert.Same(GameManager.Ritual.RitualGodPairs.Value[Gods.GourdOnRamsEye].Ritual, GameManager.Ritual.ActiveRuntimeRitual.Value.Ritual);
            Assert.Equal(new[] { "Countdown5", "Countdown4", "Countdown3", "Countdown2", "Countdown1", "RitualSelected" }, events.Take(6));
            Assert.Contains("OpenRestaurant", events);
            AssertNoRitualErrors();
        }

        [Fact]
        public void Leaving_the_circle_before_the_countdown_ends_keeps_the_vote_open()
        {
            StartSelection();
            MoveTo("Rituals/StatueAllSeeingRibEye");
            EngineLoop.RunFrames(120);
            MoveTo("SpawnPoint");
            EngineLoop.RunFrames(600);

            Assert.Equal(GameState.RitualSelection, State);
            Assert.Equal("[0/1] players have selected a ritual.", Find("Rituals/VoteText").GetComponent<TMP_Text>().text);
        }

        [Fact]
        public void Each_god_offers_a_ritual_reward_and_wrath_and_the_chosen_ritual_asks_for_offerings_and_money()
        {
            StartRitual(Gods.GoldenFreye);

            foreach (Gods god in GodUtils.PossibleGods)
            {
                RuntimeRitual offer = GameManager.Ritual.RitualGodPairs.Value[god];
                Assert.NotNull(offer.Ritual);
                Assert.NotNull(offer.Reward);
                Assert.NotNull(offer.Wrath);
            }

            RuntimeRitual ritual = GameManager.Ritual.ActiveRuntimeRitual.Value;
            Assert.Equal("Bread Offering", ritual.Ritual.RitualName);
            Assert.Equal(new[] { ("Bread", 1) }, ritual.ComputedRequirements.Select(r => (r.ItemData.Name, r.Amount)));
            Assert.Equal(1, ritual.MoneyRequired);
            AssertNoRitualErrors();
        }

        [Fact]
        public void Offerings_scale_with_the_difficulty_player_count_and_money_with_the_ritual_number()
        {
            StartSelection();
            GameManager.DifficultyPlayerCount.Set(3);
            MoveTo("Rituals/StatueGoldenFreye");
            Assert.True(EngineLoop.RunUntil(() => State == GameState.RitualInProgress, 600));
            Assert.Equal(3, GameManager.Ritual.ActiveRuntimeRitual.Value.ComputedRequirements.Single().Amount);

            var eyes = Resources.Load<RitualConfiguration>("Rituals/RitualEyeOffering");
            GameManager.Ritual.DebugStartRitual(3, Gods.GoldenFreye, eyes);
            Assert.True(EngineLoop.RunUntil(() => GameManager.Ritual.CurrentRitualNumber == 3, 120));

            RuntimeRitual ritual = GameManager.Ritual.ActiveRuntimeRitual.Value;
            Assert.Same(eyes, ritual.Ritual);
            Assert.Equal(new[] { ("Eye", 3), ("Bread", 2) }, ritual.ComputedRequirements.Select(r => (r.ItemData.Name, r.Amount)));
            Assert.Equal(5, ritual.MoneyRequired);
        }

        [Fact]
        public void Offerings_in_the_drop_zone_and_money_in_the_grill_send_the_players_to_the_ritual_room()
        {
            StartRitual();
            var messages = new List<string>();
            GameEvent.AddListener<ShowPopupMessageEvent>(shown => messages.Add(shown.PopupMessage.Title));
            MoveTo("SpawnPoint");
            SpawnOffering("Bread", 1);
            EngineLoop.RunFrames(10);
            Assert.Equal(new[] { "One more offering" }, messages);
            Assert.Equal(1, GameManager.Ritual.ActiveRuntimeRitual.Value.CurrentIngredients.Single().Amount);
            Assert.Equal(GameState.RitualInProgress, State);

            Find("Grill/MoneyInput").GetComponent<GrillMoneyInputTrigger>().RequestFillWithMoney(At("Grill"));
            EngineLoop.RunFrames(10);

            Assert.Equal(1, GameManager.Ritual.ActiveRuntimeRitual.Value.MoneySupplied);
            Assert.Equal(GameState.WaitingForPlayersToCompleteRitual, State);
            Assert.Equal(new[] { "One more offering", "Go to the ritual room" }, messages);
            AssertNoRitualErrors();
        }
    }
}
