using System.Linq;
using Bralezo.Scripts;
using Bralezo.Scripts.Gameplay;
using Bralezo.Scripts.Gameplay.Characters;
using Bralezo.Scripts.CharacterController.NPC;
using Bralezo.Scripts.Gameplay.Characters.Items;
using Bralezo.Scripts.Gameplay.Characters.Model;
using Bralezo.Scripts.Gameplay.Inventory;
using Bralezo.Scripts.Gameplay.Characters.Roles;
using Bralezo.Scripts.Gameplay.RestaurantDomain;
using Host;
using UnityEngine;
using Xunit;
using Assert = Xunit.Assert;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    public class RestaurantTests
    {

        /// <summary>
        /// Starts a run in a ritual, opens the restaurant with its sign and waits for the first party.
        /// </summary>
        private static OpenCloseSign Sign => Object.FindAnyObjectByType<OpenCloseSign>();

        private static NpcActor[] OpenRestaurant(bool boot = true)
        {
            if (boot)
            {
                GameScene.StartSinglePlayer();
            }


            GameManager.Instance.GameStateManager.UpdateGameState(GameStateManager.GameState.RitualInProgress);
            EngineLoop.RunFrame();
            Sign.StartInteraction(GameManager.LocalPlayer.InteractAbility);
            Assert.True(EngineLoop.RunUntil(() => GameManager.NpcActors.Actors.Count == 2, 300), string.Join("\n", GameScene.Errors));
            return GameManager.NpcActors.Actors.ToArray();
        }

        [Fact]
        public void A_party_takes_seats_eats_the_food_served_pays_and_leaves()
        {
            var party = OpenRestaurant();
            Assert.True(EngineLoop.RunUntil(() => party.All(npc => npc.CustomerData.IsSeated), 1200), string.Join("\n", GameScene.Errors));
            var seats = party.Select(npc => npc.CustomerData.Seat).ToArray();
            Assert.Same(seats[0].Table, seats[1].Table);
            Assert.Equal(party.Select(npc => npc.CustomerData.Seat.SitDownTransform.position), party.Select(npc => npc.transform.position));

            var plate = Resources.Load<GameObject>("Restaurant/FoodPlate");
            foreach (var seat in seats)
            {
                GameManager.Runner.Spawn(plate, seat.TableDropArea.DropPosition);
            }

            Assert.True(EngineLoop.RunUntil(() => GameManager.NpcActors.Actors.Count == 0, 3000), string.Join("\n", GameScene.Errors));
            Assert.Empty(Object.FindObjectsByType<FoodPlate>());
            Assert.Equal(2, Object.FindObjectsByType<Item>().Count(item => item.Data.UniqueId == "money"));
            Assert.All(seats, seat => Assert.Equal(Seat.OccupancyStatus.NoOccupant, seat.OccupantStatus));
            GameScene.AssertNoErrors();
        }

        [Fact]
        public void The_food_machine_grinds_a_body_part_into_a_plate_served_to_a_seated_customer()
        {
            var party = OpenRestaurant();
            Assert.True(EngineLoop.RunUntil(() => party.All(npc => npc.CustomerData.IsSeated), 1200));
            var machine = Object.FindAnyObjectByType<FoodSpawnMachine>();
            var input = machine.GetComponentInChildren<ItemPutDownLocation>();

            var part = GameManager.Runner.Spawn(Resources.Load<GameObject>("Restaurant/BodyPartItem"), input.transform.position);
            Assert.True(EngineLoop.RunUntil(() => input.TryGetItem(out Item _), 10));
            machine.SpawnFood();
            EngineLoop.RunFrame();
            Assert.True(part == null);
            var plate = Object.FindAnyObjectByType<FoodPlate>();
            Assert.NotNull(plate);
            EngineLoop.RunFrames(150);

            var seat = party[0].CustomerData.Seat.TableDropArea.GetComponent<SeatDropLocation>();
            Assert.True(seat.CanPutDown(plate.Item, null));
            seat.PutDown(plate.Item);
            Assert.True(EngineLoop.RunUntil(() => party[0].HasFlag(NpcBehaviourFlags.StartedEating), 200));
            Assert.True(plate.HasBeenEaten);
            GameScene.AssertNoErrors();
        }

        [Fact]
        public void Opening_the_sign_during_a_ritual_opens_the_restaurant_and_spawns_a_party()
        {
            var party = OpenRestaurant();

            Assert.True(GameManager.Restaurant.IsOpen);
            Assert.Equal(2, party[0].Party.OriginalPartySize);
            Assert.All(party, npc =>
            {
                Assert.Same(party[0].Party, npc.Party);
                Assert.True(npc.HasFlag(NpcBehaviourFlags.WantsFood));
                Assert.Equal("customer-profile", npc.CustomerData.NpcProfile.UniqueId);
                Assert.IsType<CustomerTrait>(Assert.Single(npc.CustomerData.Traits));
                Assert.Equal("customer-model", npc.GetComponent<CharacterModelLoader>().CharacterModel.UniqueId);
            });
            GameScene.AssertNoErrors();
        }

        [Fact]
        public void The_sign_opens_only_during_a_ritual_and_a_failed_ritual_closes_and_sends_guests_away()
        {
            GameScene.StartSinglePlayer();
            Sign.StartInteraction(GameManager.LocalPlayer.InteractAbility);
            EngineLoop.RunFrames(10);
            Assert.False(GameManager.Restaurant.IsOpen);

            var party = OpenRestaurant(boot: false);
            GameManager.Instance.GameStateManager.UpdateGameState(GameStateManager.GameState.RitualFailed);
            EngineLoop.RunFrames(2);
            Assert.False(GameManager.Restaurant.IsOpen);
            Assert.All(party, npc => Assert.True(npc.HasFlag(NpcBehaviourFlags.ForcedLeaving)));
            Assert.True(EngineLoop.RunUntil(() => GameManager.NpcActors.Actors.Count == 0, 1200));
            GameScene.AssertNoErrors();
        }
    }
}
