/*
 * Drives the restaurant gameplay end to end in a running scene. Each test starts a single-player
 * or client session, usually opens the restaurant through the sign during a ritual, and then moves
 * the player with teleports, simulated keys and mouse taps. It steps the engine frame by frame
 * until customer, machine, jukebox or police state changes. The helpers share the static
 * GameManager and GameScene state, so a scene must be started before they are used. Waits poll a
 * condition against a frame limit, and every test ends with GameScene.AssertNoErrors.
 */
using System.Linq;
using Bralezo.Scripts;
using Fusion;
using Bralezo.Scripts.Gameplay;
using Bralezo.Scripts.Gameplay.Characters;
using Bralezo.Scripts.CharacterController.NPC;
using Bralezo.Scripts.Gameplay.Characters.Brain.Suspicion;
using Bralezo.Scripts.Gameplay.Characters.Items;
using Bralezo.Scripts.Gameplay.Health;
using Bralezo.Scripts.Gameplay.Punishment;
using Bralezo.Scripts.Gameplay.Punishment.UI;
using TMPro;
using Bralezo.Scripts.Gameplay.Characters.Model;
using Bralezo.Scripts.Gameplay.Inventory;
using Bralezo.Scripts.Gameplay.Characters.Roles;
using Bralezo.Scripts.Gameplay.RestaurantDomain;
using Host;
using Bralezo.Scripts.Utils;
using Bralezo.Scripts.Gameplay.RestaurantDomain.PressMachine;
using Bralezo.Scripts.Menus.Popups.Implementations;
using GodspearP.UIElements;
using Bralezo.Scripts.Audio;
using Bralezo.Scripts.CharacterController.Interactables;
using Bralezo.Scripts.Gameplay.Characters.Roles.Party;
using FMODUnity;
using HighlightPlus;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using Assert = Xunit.Assert;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    public class RestaurantTests
    {

        /// <summary>
        /// Walks the player half a metre in front of the target and presses the interact key.
        /// </summary>
        private static void Interact(Transform target)
        {
            // Only the target's x and z are kept, and the height is forced to the floor. For
            // example, a target at (2, 1, 5) puts the player at (2, 0, 4.5). The player's rotation
            // is not touched, so the facing set by earlier steps still applies.
            GameManager.LocalPlayer.SetPosition(new Vector3(target.position.x, 0f, target.position.z - 0.5f));
            // The key is held for five frames between the press and the release, rather than
            // tapped within a single frame.
            EngineLoop.RunFrames(5);
            InputSystem.Press("<Keyboard>/e");
            EngineLoop.RunFrames(5);
            InputSystem.Release("<Keyboard>/e");
            // The wait's result is not asserted. If the ability is still active after 60 frames,
            // Interact simply returns and the caller's own assertions decide the outcome.
            EngineLoop.RunUntil(() => !GameManager.LocalPlayer.InteractAbility.IsAbilityActive, 60);
        }

        /// <summary>
        /// Stands the player on the ground below the spot, picks the item up with the pick-up key there, then looks at
        /// the target and presses the use button.
        /// </summary>
        private static void PutDown(Item item, Vector3 target, Vector3 standAt)
        {
            var player = GameManager.LocalPlayer;
            // Vector3 is a struct, so this zeroes the height only in the local copy and leaves the
            // caller's vector unchanged.
            standAt.y = 0f;
            player.SetPosition(standAt);
            player.SetRotation(Quaternion.identity);
            // The item is placed at eye height, half a metre along +z. With the identity rotation
            // the player faces +z, so the item is straight ahead when the pick-up key is tapped.
            item.SetPositionAndRotation(standAt + new Vector3(0f, 1.6f, 0.5f), Quaternion.identity);
            EngineLoop.RunFrames(2);
            GameScene.Tap("<Keyboard>/f");
            // The look direction runs from the eye point (standAt plus 1.6 up) to the target. For
            // example, standing at the origin with a target at (0, 1, 1) gives (0, -0.6, 1), a
            // view tilted down toward the spot.
            player.SetRotation(Quaternion.LookRotation(target - standAt - Vector3.up * 1.6f));
            EngineLoop.RunFrames(5);
            // Nothing waits after the click, so callers run frames or poll for the result
            // themselves.
            GameScene.Tap("<Mouse>/leftButton");
        }

        /// <summary>
        /// Spawns the prefab once per position through the network runner and returns the Item
        /// components in the same order as the positions. Callers index [0] when they pass a single
        /// position.
        /// </summary>
        private static Item[] SpawnItems(string prefab, params Vector3[] positions) =>
            positions.Select(position => GameManager.Runner.Spawn(Resources.Load<GameObject>(prefab), position).GetComponent<Item>()).ToArray();

        /// <summary>
        /// Looked up again on every access, and it takes whichever single OpenCloseSign the scene
        /// holds.
        /// </summary>
        private static OpenCloseSign Sign => Object.FindAnyObjectByType<OpenCloseSign>();

        private static NpcActor[] OpenRestaurant(bool boot = true)
        {
            // Passing false lets a test that already started the scene, or changed the ritual,
            // reuse this helper without booting a second time.
            if (boot)
            {
                GameScene.StartSinglePlayer();
                GameScene.SkipIntro();
            }

            // The ritual state is set before the sign is used. Another test here shows that the
            // sign does not open the restaurant outside a ritual.
            GameManager.Instance.GameStateManager.UpdateGameState(GameStateManager.GameState.RitualInProgress);
            Interact(Sign.transform);
            // Requires exactly two actors, the first party. If the wait runs out, the scene's
            // logged errors are joined into the failure message.
            Assert.True(EngineLoop.RunUntil(() => GameManager.NpcActors.Actors.Count == 2, 300), string.Join("\n", GameScene.Errors));
            // Copied into an array, so actors that arrive or leave later do not change the party
            // the test holds.
            return GameManager.NpcActors.Actors.ToArray();
        }

        [Fact]
        public void A_party_takes_seats_eats_the_food_served_pays_and_leaves()
        {
            var party = OpenRestaurant();
            Assert.True(EngineLoop.RunUntil(() => party.All(npc => npc.CustomerData.IsSeated), 1200), string.Join("\n", GameScene.Errors));
            var seats = party.Select(npc => npc.CustomerData.Seat).ToArray();
            // Both guests of a party must sit at the same table.
            Assert.Same(seats[0].Table, seats[1].Table);
            Assert.Equal(party.Select(npc => npc.CustomerData.Seat.SitDownTransform.position), party.Select(npc => npc.transform.position));
            // Waiting for its food, a guest looks around at eye height, a metre out.
            Vector3 lookAround = party[0].transform.Find("LookAroundTarget").localPosition;
            // The distance from eye height is compared to three decimal places. For example, a
            // local position of (0, 1.4, 1) gives exactly 1.
            Assert.Equal(1f, (lookAround - Vector3.up * 1.4f).magnitude, 3);

            var plate = Resources.Load<GameObject>("Restaurant/FoodPlate");
            foreach (var seat in seats)
            {
                // Plates are spawned straight onto each seat's drop position, which skips carrying
                // them with the player.
                GameManager.Runner.Spawn(plate, seat.TableDropArea.DropPosition);
            }

            // The limit is large because the guests must eat, pay and walk out before the actor
            // list empties.
            Assert.True(EngineLoop.RunUntil(() => GameManager.NpcActors.Actors.Count == 0, 3000), string.Join("\n", GameScene.Errors));
            Assert.Empty(Object.FindObjectsByType<FoodPlate>());
            // Exactly two money items are expected, which is one per guest of the two-person
            // party.
            Assert.Equal(2, Object.FindObjectsByType<Item>().Count(item => item.Data.UniqueId == "money"));
            // Once the party leaves, every seat it used must be released.
            Assert.All(seats, seat => Assert.Equal(Seat.OccupancyStatus.NoOccupant, seat.OccupantStatus));
            GameScene.AssertNoErrors();
        }

        [Fact]
        public void The_food_machine_grinds_a_body_part_into_a_plate_served_to_a_seated_customer()
        {
            var party = OpenRestaurant();
            Assert.True(EngineLoop.RunUntil(() => party.All(npc => npc.CustomerData.IsSeated), 1200));
            var machine = Object.FindAnyObjectByType<FoodSpawnMachine>();
            // The grinder's input slot is a child of the machine, and the body part must land
            // there before the button does anything.
            var input = machine.GetComponentInChildren<ItemPutDownLocation>();

            // Spawned at the origin only for PutDown to move it in front of the player to be
            // picked up.
            var part = SpawnItems("Restaurant/BodyPartItem", Vector3.zero)[0];
            // The player stands 0.6 m to the side of the input and 1.2 m back from it, on the
            // floor, and looks at it to drop the part.
            PutDown(part, input.transform.position, input.transform.position + new Vector3(0.6f, 0f, -1.2f));
            Assert.True(EngineLoop.RunUntil(() => input.TryGetItem(out Item _), 10));
            Interact(machine.transform.Find("Button"));
            // The comparison uses Unity's overloaded equality, so it is true once the grinder has
            // destroyed the part.
            Assert.True(part == null);
            var plate = Object.FindAnyObjectByType<FoodPlate>();
            Assert.NotNull(plate);
            // These frames pass before serving so the plate produced by the grinder has settled.
            EngineLoop.RunFrames(150);

            Vector3 place = party[0].CustomerData.Seat.TableDropArea.transform.position;
            // The stand point is one horizontal metre beyond the drop area, on the side away from
            // the guest. For example, a guest at (0, 0, 0) and a place at (0, 0.8, 1) give a
            // direction of (0, 0, 1) and a stand point of (0, 0, 2) once PutDown zeroes the
            // height.
            PutDown(plate.Item, place, place + Vector3.Scale(place - party[0].transform.position, new Vector3(1f, 0f, 1f)).normalized);
            Assert.True(EngineLoop.RunUntil(() => party[0].HasFlag(NpcBehaviourFlags.StartedEating), 200));
            Assert.True(plate.HasBeenEaten);

            // Fed while the companion is not, the guest waits, and says so to a player who looks at it.
            Assert.True(EngineLoop.RunUntil(() => party[0].HasFlag(NpcBehaviourFlags.HasEaten), 600));
            // Subtracting the guest's height and 1.5 on z puts the player on the floor 1.5 m
            // behind the guest along z. Facing +z then points the view at the guest.
            GameManager.LocalPlayer.SetPosition(party[0].transform.position - new Vector3(0f, party[0].transform.position.y, 1.5f));
            GameManager.LocalPlayer.SetRotation(Quaternion.LookRotation(Vector3.forward));
            EngineLoop.RunFrames(2);
            Assert.Equal("WAITING...", GameScene.Find("Hud/Interaction/Name").GetComponent<TMP_Text>().text);
            // Only the fed guest shows the waiting effect. Its companion, still unfed, does not.
            Assert.Equal((true, false), (party[0].transform.Find("StatusEffects/Waiting").gameObject.activeSelf, party[1].transform.Find("StatusEffects/Waiting").gameObject.activeSelf));
            GameScene.AssertNoErrors();
        }

        [Fact]
        public void Opening_the_sign_during_a_ritual_opens_the_restaurant_and_spawns_a_party()
        {
            var party = OpenRestaurant();

            Assert.True(GameManager.Restaurant.IsOpen);
            // OriginalPartySize records the size the party was spawned with. The later death tests
            // count losses separately through PartyMembersKilled.
            Assert.Equal(2, party[0].Party.OriginalPartySize);
            Assert.All(party, npc =>
            {
                Assert.Same(party[0].Party, npc.Party);
                Assert.True(npc.HasFlag(NpcBehaviourFlags.WantsFood));
                Assert.Equal("customer-profile", npc.CustomerData.NpcProfile.UniqueId);
                // Assert.Single requires exactly one trait on each guest, and IsType rejects
                // subclasses of CustomerTrait.
                Assert.IsType<CustomerTrait>(Assert.Single(npc.CustomerData.Traits));
                Assert.Equal("customer-model", npc.GetComponent<CharacterModelLoader>().CharacterModel.UniqueId);
            });
            GameScene.AssertNoErrors();
        }

        [Fact]
        public void The_sign_opens_only_during_a_ritual_and_a_failed_ritual_closes_and_sends_guests_away()
        {
            GameScene.StartSinglePlayer();
            GameScene.SkipIntro();
            // No ritual state has been set at this point, so using the sign must leave the
            // restaurant closed.
            Interact(Sign.transform);
            Assert.False(GameManager.Restaurant.IsOpen);

            // boot is false because the scene is already running, so OpenRestaurant only sets the
            // ritual state and uses the sign.
            var party = OpenRestaurant(boot: false);
            GameManager.Instance.GameStateManager.UpdateGameState(GameStateManager.GameState.RitualFailed);
            // Two frames let the failed state close the restaurant and flag the guests before the
            // checks run.
            EngineLoop.RunFrames(2);
            Assert.False(GameManager.Restaurant.IsOpen);
            // Every guest must be flagged ForcedLeaving, not only some of them.
            Assert.All(party, npc => Assert.True(npc.HasFlag(NpcBehaviourFlags.ForcedLeaving)));
            Assert.True(EngineLoop.RunUntil(() => GameManager.NpcActors.Actors.Count == 0, 1200));
            GameScene.AssertNoErrors();
        }

        [Fact]
        public void The_press_turns_two_body_parts_into_a_new_ingredient_once_both_levers_are_pulled()
        {
            GameScene.StartSinglePlayer();
            GameScene.SkipIntro();
            var press = Object.FindAnyObjectByType<ItemPressMachine>();
            // The parts are spawned directly on the left and right deposits, so no player carry is
            // involved.
            var parts = SpawnItems("Restaurant/BodyPartItem", press.transform.Find("LeftDeposit").position, press.transform.Find("RightDeposit").position);
            Assert.True(EngineLoop.RunUntil(() => press.PressState == ItemPressMachine.ItemPressState.Ready, 30));

            // Both levers must be pulled. After the first lever alone, the press is not checked.
            Interact(press.transform.Find("LeftLever"));
            Interact(press.transform.Find("RightLever"));
            Assert.Equal(ItemPressMachine.ItemPressState.Charging, press.PressState);
            Assert.True(EngineLoop.RunUntil(() => Object.FindObjectsByType<Item>().Any(item => item.Data.UniqueId == "ritual-eye"), 400));
            // Both inputs are consumed, which Unity's null comparison confirms once they are
            // destroyed.
            Assert.All(parts, part => Assert.True(part == null));
            Assert.True(EngineLoop.RunUntil(() => press.PressState == ItemPressMachine.ItemPressState.WaitingForItems, 120));
            // After the cycle, every lever is released again for the next batch.
            Assert.All(press.GetComponentsInChildren<ItemPressLever>(), lever => Assert.False(lever.IsPulled));
            GameScene.AssertNoErrors();
        }

        [Fact]
        public void The_grinder_and_the_press_shoot_back_what_no_recipe_takes()
        {
            GameScene.StartSinglePlayer();
            GameScene.SkipIntro();
            var grinder = Object.FindAnyObjectByType<FoodSpawnMachine>();
            var press = Object.FindAnyObjectByType<ItemPressMachine>();
            // Money goes into the grinder's input. The press gets a body part on one side and
            // money on the other, a pairing that must not yield the eye.
            var money = SpawnItems("Restaurant/MoneyItem", grinder.GetComponentInChildren<ItemPutDownLocation>().transform.position)[0];
            var pair = SpawnItems("Restaurant/BodyPartItem", press.transform.Find("LeftDeposit").position)
                .Concat(SpawnItems("Restaurant/MoneyItem", press.transform.Find("RightDeposit").position)).ToArray();
            // These frames let the spawned items settle onto their slots before any button or
            // lever is used.
            EngineLoop.RunFrames(5);

            Interact(grinder.transform.Find("Button"));
            Interact(press.transform.Find("LeftLever"));
            Interact(press.transform.Find("RightLever"));
            // The press passes through Error and then returns to WaitingForItems within two
            // separate limits of 200 frames each.
            Assert.True(EngineLoop.RunUntil(() => press.PressState == ItemPressMachine.ItemPressState.Error, 200));
            Assert.True(EngineLoop.RunUntil(() => press.PressState == ItemPressMachine.ItemPressState.WaitingForItems, 200));

            Assert.Null(Object.FindAnyObjectByType<FoodPlate>());
            // All three rejected items must be moving once they are shot back out, so their
            // velocity is no longer zero.
            Assert.All(pair.Append(money), item => Assert.NotEqual(Vector3.zero, item.RigidBody.linearVelocity));
            Assert.DoesNotContain(Object.FindObjectsByType<Item>(), item => item.Data.UniqueId == "ritual-eye");
            GameScene.AssertNoErrors();
        }

        [Fact]
        public void A_music_lover_unlocked_after_a_ritual_plays_the_jukebox_which_distracts_guests_and_ducks_the_music()
        {
            var party = OpenRestaurant();
            var jukebox = Object.FindAnyObjectByType<Jukebox>();
            var music = GameObject.Find("Music").GetComponent<StudioEventEmitter>();
            // Publishing the completed-ritual event before spawning is what unlocks the music
            // lover party. One frame lets the event take effect.
            Resources.Load<NetworkedEventConfig>("Rituals/EventRitualCompleted").Publish();
            EngineLoop.RunFrame();
            Object.FindAnyObjectByType<CustomerSpawner>().SpawnParty(Resources.Load<CustomerPartyType>("Restaurant/PartyMusicLover"));

            Assert.True(EngineLoop.RunUntil(() => jukebox.IsPlaying, 1200));
            var lover = GameManager.NpcActors.Actors.Single(npc => npc.CustomerData.NpcProfile.UniqueId == "customer-profile-music-lover");
            // The music lover must be standing within half a metre of the jukebox's walk-to point.
            Assert.True(Vector3.Distance(lover.transform.position, jukebox.NpcInteractionDestination.WalkToPoint.position) < 0.5f);
            EngineLoop.RunFrames(60);
            music.EventInstance.getVolume(out float ducked);
            // After 60 frames of play, the music event's volume reads exactly 0.
            Assert.Equal(0f, ducked);
            // Every guest of the first party looks at the jukebox model while it plays.
            Assert.All(party, npc => Assert.Equal(jukebox.transform.Find("Model").position, npc.LookAtSource.GetLookAtTarget()));

            Assert.True(EngineLoop.RunUntil(() => !jukebox.IsPlaying, 1500));
            EngineLoop.RunFrames(120);
            music.EventInstance.getVolume(out float restored);
            // About 120 frames after the jukebox stops, the music is back at full volume.
            Assert.Equal(1f, restored);
            // Only the first guest is checked for looking away again.
            Assert.NotEqual(jukebox.transform.Find("Model").position, party[0].LookAtSource.GetLookAtTarget());
            GameScene.AssertNoErrors();
        }

        [Fact]
        public void A_coin_starts_the_jukebox_only_while_it_is_idle()
        {
            GameScene.StartSinglePlayer();
            var jukebox = Object.FindAnyObjectByType<Jukebox>();
            // The coin and the plate are both spawned at the origin. The jukebox is called
            // directly, so the player's position does not matter.
            var coin = SpawnItems("Restaurant/MoneyItem", Vector3.zero)[0];
            var plate = SpawnItems("Restaurant/FoodPlate", Vector3.zero)[0];

            // A plate is rejected and a coin is accepted, and a coin is rejected again once the
            // jukebox is playing.
            Assert.False(jukebox.CanInteractWith(plate));
            Assert.True(jukebox.CanInteractWith(coin));
            jukebox.PerformInteraction(coin);
            EngineLoop.RunFrames(2);
            Assert.True(jukebox.IsPlaying);
            Assert.True(jukebox.GetComponent<BaseSoundEvent>().IsPlaying());
            Assert.False(jukebox.CanInteractWith(coin));
            GameScene.AssertNoErrors();
        }

        [Fact]
        public void A_guest_who_sees_a_body_part_grows_suspicious_and_goes_to_investigate_it_and_one_in_the_kitchen_panics()
        {
            var party = OpenRestaurant();
            Assert.True(EngineLoop.RunUntil(() => party.All(npc => npc.CustomerData.IsSeated), 1200));
            var watcher = party[0];
            // The part lies 2 m ahead of the seated guest along +z, 5 cm above its feet.
            var part = SpawnItems("Restaurant/BodyPartItem", watcher.transform.position + new Vector3(0f, 0.05f, 2f))[0];

            // If the wait fails, the message carries the guest's suspicion level.
            Assert.True(EngineLoop.RunUntil(() => watcher.HasFlag(NpcBehaviourFlags.Investigating), 600), $"{watcher.Suspicion.CurrentSuspicionLevel.Value}");
            Assert.Same(part.GetComponent<SuspiciousItem>(), watcher.Suspicion.SuspiciousObject);
            Assert.True(watcher.Suspicion.CurrentSuspicionLevel.Value >= 0.5f);
            Transform meter = watcher.transform.Find("SuspicionMeter/Meter");
            Assert.True(meter.gameObject.activeSelf);
            // The meter's fill amount mirrors the suspicion value exactly.
            Assert.Equal(watcher.Suspicion.CurrentSuspicionLevel.Value, meter.Find("Fill").GetComponent<Image>().fillAmount);
            Assert.NotEqual("SuspicionLow", meter.Find("Icon").GetComponent<Image>().sprite.name);
            Assert.True(part.transform.Find("Highlight").GetComponent<HighlightEffect>().highlighted);
            // The guest must get within half a metre beyond the item's own approach distance.
            Assert.True(EngineLoop.RunUntil(() => Vector3.Distance(watcher.transform.position, part.transform.position) < part.Data.ApproachDistance + 0.5f, 600));

            var companion = party[1];
            // The flag is read before the teleport, so the test proves that entering the kitchen
            // caused the panic.
            bool panickedBefore = companion.HasFlag(NpcBehaviourFlags.Panicked);
            companion.SetPosition(GameScene.Find("Kitchen").transform.position);
            EngineLoop.RunFrames(2);
            Assert.False(panickedBefore);
            Assert.True(companion.HasFlag(NpcBehaviourFlags.Panicked));
            var voice = companion.transform.Find("Voice").GetComponent<BaseSoundEvent>();
            // The voice parameter is read into a float and compared with the enum value cast to
            // float.
            voice.EventInstance.getParameterByName("Voice_Type", out float voiceType);
            Assert.True(voice.IsPlaying());
            Assert.Equal((float)NpcActorVoiceEvent.Scream, voiceType);
            GameScene.AssertNoErrors();
        }

        [Fact]
        public void A_guest_whose_companion_dies_worries_then_searches_the_restaurant()
        {
            var party = OpenRestaurant();
            Assert.True(EngineLoop.RunUntil(() => party.All(npc => npc.CustomerData.IsSeated), 1200));
            var (victim, survivor) = (party[0], party[1]);
            // The death is requested with the local player's network object as its source.
            victim.LifeStatus.RequestLifeStateChange(GameManager.LocalPlayer.Object, LifeState.Dead);
            EngineLoop.RunFrames(2);
            Assert.Equal(1, survivor.Party.PartyMembersKilled);
            // The victim itself must not gain any suspicion from its own death.
            Assert.False(victim.Suspicion.CurrentSuspicionLevel.Value > 0f);

            Assert.True(EngineLoop.RunUntil(() => survivor.HasFlag(NpcBehaviourFlags.Worried), 400));
            Assert.Contains(survivor.StatusEffects, effect => effect.StatusEffect.UniqueId == "status-worried");
            // The survivor's seated position is recorded before the search, to measure how far it
            // walks.
            var seat = survivor.transform.position;
            Assert.True(EngineLoop.RunUntil(() => survivor.HasFlag(NpcBehaviourFlags.Searching), 400));
            Assert.True(survivor.transform.Find("StatusEffects/Searching").gameObject.activeSelf);
            // The survivor must move more than 2 m from its seat.
            Assert.True(EngineLoop.RunUntil(() => Vector3.Distance(seat, survivor.transform.position) > 2f, 600));
            Assert.True(survivor.Suspicion.CurrentSuspicionLevel.Value >= 0.35f);
            GameScene.AssertNoErrors();
        }

        [Fact]
        public void A_customer_knocked_out_then_killed_with_the_cleaver_drops_body_parts_and_leaves_its_party_a_guest_who_sees_it_panics_and_police_who_see_a_swing_shoot()
        {
            var party = OpenRestaurant();
            Assert.True(EngineLoop.RunUntil(() => party.All(npc => npc.CustomerData.IsSeated), 1200));
            var (victim, companion) = (party[0], party[1]);
            var player = GameManager.LocalPlayer;
            // The player stands 1 m along +z from the victim and faces -z, toward it.
            player.SetPosition(victim.transform.position + new Vector3(0f, 0f, 1f));
            player.SetRotation(Quaternion.LookRotation(-Vector3.forward));
            // With the player facing -z, the cleaver is spawned at eye height half a metre in
            // front of the player for the pick-up key.
            SpawnItems("Items/CleaverItem", player.transform.position + new Vector3(0f, 1.6f, -0.5f));
            EngineLoop.RunFrames(2);
            GameScene.Tap("<Keyboard>/f");
            Object.FindAnyObjectByType<CustomerSpawner>().SpawnParty(Resources.Load<CustomerPartyType>("Restaurant/PartyDuo"));
            NpcActor newcomer = null;
            // The assignment inside the predicate stores the first actor from outside the first
            // party that comes within 9 m of the victim.
            Assert.True(EngineLoop.RunUntil(() => (newcomer = GameManager.NpcActors.Actors.Except(party)
                .FirstOrDefault(npc => Vector3.Distance(npc.transform.position, victim.transform.position) < 9f)) != null, 600));
            GameScene.Tap("<Mouse>/leftButton");
            EngineLoop.RunFrames(40);
            LifeState afterFirstHit = victim.LifeStatus.LifeState;
            // The cooldown fills are captured 40 frames into the first swing's cooldown, and the
            // assertion below expects a single one between 0.1 and 0.9.
            float[] cooldowns = GameScene.Find("Hud/ItemHints").GetComponentsInChildren<Image>().Where(image => image.name == "Cooldown").Select(image => image.fillAmount).ToArray();
            // This second swing comes only 40 frames after the first, so it must leave the victim
            // knocked out. The third, 40 frames later, kills.
            GameScene.Tap("<Mouse>/leftButton");
            EngineLoop.RunFrames(40);
            LifeState afterTooSoon = victim.LifeStatus.LifeState;
            GameScene.Tap("<Mouse>/leftButton");
            EngineLoop.RunFrames(100);

            Assert.Equal(LifeState.KnockedOut, afterFirstHit);
            Assert.InRange(Assert.Single(cooldowns), 0.1f, 0.9f);
            Assert.Equal(LifeState.KnockedOut, afterTooSoon);
            Assert.Equal(LifeState.Dead, victim.LifeStatus.LifeState);
            var parts = Object.FindObjectsByType<Item>().Where(item => item.Data.UniqueId == "body-part").ToArray();
            Assert.Equal(2, parts.Length);
            // Exactly two body parts must drop, each within half a metre of the body.
            Assert.All(parts, part => Assert.True(Vector3.Distance(part.transform.position, victim.transform.position) < 0.5f));
            Assert.Equal(1, companion.Party.PartyMembersKilled);
            Assert.DoesNotContain(victim, companion.Party.ActiveMembers);
            // The dead guest's seat is marked Away, not NoOccupant.
            Assert.Equal(Seat.OccupancyStatus.Away, victim.CustomerData.Seat.OccupantStatus);
            Assert.True(newcomer.HasFlag(NpcBehaviourFlags.Panicked));

            // A one-officer police party is spawned already worried and searching, so it reacts to
            // what it sees without a lead-in.
            var officer = Object.FindAnyObjectByType<CustomerSpawner>().SpawnParty("Police", Resources.Load<CustomerPartyType>("Restaurant/PartyPolice"), 1,
                npc => npc.SetFlag(NpcBehaviourFlags.Worried | NpcBehaviourFlags.Searching, true)).ActiveMembers.Single();
            EngineLoop.RunFrames(2);
            // The player stands 2 m in front of the officer and faces the same way as the officer,
            // so the swing happens in the officer's view.
            player.SetPosition(officer.transform.position + officer.transform.forward * 2f);
            player.SetRotation(Quaternion.LookRotation(officer.transform.forward));
            EngineLoop.RunFrames(2);
            // Hunting is read before the swing, so the test proves that the swing caused it.
            bool huntingBefore = officer.HasFlag(NpcBehaviourFlags.Hunting);
            GameScene.Tap("<Mouse>/leftButton");

            Assert.False(huntingBefore);
            Assert.True(officer.HasFlag(NpcBehaviourFlags.Hunting));
            var popup = Object.FindAnyObjectByType<GodMessagePopup>(FindObjectsInactive.Include);
            Assert.True(EngineLoop.RunUntil(() => popup.IsOpen && popup.transform.Find("Background/Title").GetComponent<TMP_Text>().text == "The police saw that", 300));
            Assert.True(EngineLoop.RunUntil(() => player.LifeStatus.LifeState == LifeState.Dead, 300));
            GameScene.AssertNoErrors();
        }

        [Fact]
        public void In_the_third_ritual_a_full_restaurant_keeps_its_customer_spawner_running()
        {
            GameScene.StartSinglePlayer();
            GameScene.SkipIntro();
            GameManager.Ritual.DebugStartRitual(3, Gods.GoldenFreye);
            Assert.True(EngineLoop.RunUntil(() => GameManager.Ritual.CurrentRitualNumber == 3, 600));
            OpenRestaurant(boot: false);
            // A second party, as the tester's spawn request sends one, takes the other table.
            Object.FindAnyObjectByType<CustomerSpawner>().SpawnRandomParty();
            // Four seated actors means both parties hold a table each, which fills the restaurant.
            Assert.True(EngineLoop.RunUntil(() => GameManager.NpcActors.Actors.Count == 4 && GameManager.NpcActors.Actors.All(npc => npc.CustomerData.IsSeated), 1500));

            // The spawner's next party is due within 65 s of the opening, while every table is taken.
            EngineLoop.RunFrames(65 * 60);
            GameScene.AssertNoErrors();
        }

        [Fact]
        public void A_donut_bribes_a_police_officer_into_leaving()
        {
            OpenRestaurant();
            // Spawned already worried and searching, like the officer in the cleaver test.
            var officer = Object.FindAnyObjectByType<CustomerSpawner>().SpawnParty("Police", Resources.Load<CustomerPartyType>("Restaurant/PartyPolice"), 1,
                npc => npc.SetFlag(NpcBehaviourFlags.Worried | NpcBehaviourFlags.Searching, true)).ActiveMembers.Single();
            var player = GameManager.LocalPlayer;
            // The donut is placed at eye height half a metre ahead of the player, where the held F
            // key picks it up.
            var donut = SpawnItems("Restaurant/DonutItem", player.transform.position + new Vector3(0f, 1.6f, 0.5f))[0];
            EngineLoop.RunFrames(2);
            InputSystem.Press("<Keyboard>/f");
            EngineLoop.RunFrames(5);
            InputSystem.Release("<Keyboard>/f");
            EngineLoop.RunFrames(60);

            // The player stands 1.5 m behind the officer and faces its back.
            player.SetPosition(officer.transform.position - officer.transform.forward * 1.5f);
            player.SetRotation(Quaternion.LookRotation(officer.transform.forward));
            InputSystem.Press("<Mouse>/leftButton");
            EngineLoop.RunFrames(3);
            InputSystem.Release("<Mouse>/leftButton");
            EngineLoop.RunFrames(70);

            Assert.True(officer.HasFlag(NpcBehaviourFlags.ForcedLeaving));
            // An object named Donut exists by name, while the carried donut item itself has been
            // destroyed.
            Assert.NotNull(GameObject.Find("Donut"));
            Assert.True(donut == null);
            // The officer's object is destroyed once it has left, which Unity's null comparison
            // detects.
            Assert.True(EngineLoop.RunUntil(() => officer == null, 1200));
            GameScene.AssertNoErrors();
        }

        [Fact]
        public void A_hunting_officer_watches_but_never_shoots_a_player_holding_a_donut()
        {
            OpenRestaurant();
            var officer = Object.FindAnyObjectByType<CustomerSpawner>().SpawnParty("Police", Resources.Load<CustomerPartyType>("Restaurant/PartyPolice"), 1,
                npc => npc.SetFlag(NpcBehaviourFlags.Worried | NpcBehaviourFlags.Searching | NpcBehaviourFlags.Hunting, true)).ActiveMembers.Single();
            var player = GameManager.LocalPlayer;
            // The donut goes straight into the inventory through the pick-up request, with no key
            // press.
            player.Inventory.RequestPickupItem(SpawnItems("Restaurant/DonutItem", player.transform.position)[0]);
            EngineLoop.RunFrames(2);
            player.SetPosition(officer.transform.position + officer.transform.forward * 3f);

            // That is 1200 frames, or 20 s at 60 frames a second, spent 3 m in front of a hunting
            // officer.
            EngineLoop.RunFrames(20 * 60);

            Assert.Equal(LifeState.Alive, player.LifeStatus.LifeState);
            Assert.True(officer.HasFlag(NpcBehaviourFlags.Hunting));
            Assert.True(player.Inventory.IsHoldingItem);
            GameScene.AssertNoErrors();
        }

        [Fact]
        public void Police_come_after_an_escape_search_and_hunt_down_a_player_seen_with_meat()
        {
            // This is a client session joined to a host started elsewhere, so the restaurant is
            // driven from the client's side.
            GameScene.Boot();
            GameScene.HostElsewhere("PLC123");
            GameScene.JoinAsClient("PLC123");
            GameScene.SkipIntro();
            var police = GameManager.PoliceManager;
            GameManager.Instance.GameStateManager.UpdateGameState(GameStateManager.GameState.RitualInProgress);
            EngineLoop.RunFrame();
            // The sign's interaction is started directly from the local player's ability, without
            // a key press.
            Sign.StartInteraction(GameManager.LocalPlayer.InteractAbility);
            Assert.True(EngineLoop.RunUntil(() => GameManager.NpcActors.Actors.Count == 2 && GameManager.NpcActors.Actors.All(npc => npc.CustomerData.IsSeated), 1500));
            var party = GameManager.NpcActors.Actors.ToArray();
            var holder = GameManager.Players.Players.First();
            // The holder stands 2 m along +z from a seated guest, carrying a body part.
            holder.SetPosition(party[0].transform.position + new Vector3(0f, 0f, 2f));
            holder.Inventory.RequestPickupItem(SpawnItems("Restaurant/BodyPartItem", holder.transform.position)[0]);

            Assert.True(EngineLoop.RunUntil(() => police.CurrentPoliceState == PoliceManager.PoliceState.Incoming, 1200));
            // One frame lets the HUD reflect the Incoming state before its text is read.
            EngineLoop.RunFrame();
            var hud = GameObject.Find("PoliceHud").transform;
            Assert.Equal("Popo incoming: level 1!", hud.Find("Arriving/Text").GetComponent<TMP_Text>().text);
            Assert.True(hud.Find("Arriving").GetComponent<AppearableElement>().IsVisible);
            // Exactly one player must have died before the police start searching.
            Assert.True(EngineLoop.RunUntil(() => GameManager.Players.Players.Count(p => p.LifeStatus.LifeState == LifeState.Dead) == 1, 400));
            Assert.True(EngineLoop.RunUntil(() => police.CurrentPoliceState == PoliceManager.PoliceState.Searching, 4000));
            var officers = GameManager.NpcActors.Actors.Where(npc => npc.CustomerData.NpcProfile.UniqueId == "police-profile").ToArray();
            // The number of officers matches both the escalation level and the manager's active
            // count.
            Assert.Equal(police.EscalationLevel, officers.Length);
            Assert.Equal(officers.Length, police.ActivePoliceCount);
            var officer = officers[0];
            EngineLoop.RunFrame();
            // The police's arrival is announced to the player.
            var hint = Object.FindAnyObjectByType<GodMessagePopup>(FindObjectsInactive.Include);
            Assert.Equal((true, "The police are here"), (hint.IsOpen, hint.transform.Find("Background/Title").GetComponent<TMP_Text>().text));
            Assert.True(hud.Find("Investigating").GetComponent<AppearableElement>().IsVisible);
            // The HUD shows one icon per officer.
            Assert.Equal(officers.Length, hud.Find("Investigating/Icons").GetComponentsInChildren<PoliceIcon>().Length);

            // Single enforces that exactly one player is still alive.
            var survivor = GameManager.Players.Players.Single(p => p.LifeStatus.LifeState == LifeState.Alive);
            survivor.Inventory.RequestPickupItem(SpawnItems("Restaurant/BodyPartItem", survivor.transform.position)[0]);
            // The survivor stays in the officer's sight until hunted down.
            bool StandInSight(bool done)
            {
                survivor.SetPosition(officer.transform.position + officer.transform.forward * 3f);
                return done;
            }
            Assert.True(EngineLoop.RunUntil(() => StandInSight(police.CurrentPoliceState == PoliceManager.PoliceState.Hunting), 600));
            Assert.True(EngineLoop.RunUntil(() => StandInSight(officer.transform.Find("StatusEffects/Hunting").gameObject.activeSelf), 60));
            Assert.True(officer.transform.Find("Highlight").GetComponent<HighlightEffect>().highlighted);
            // The || operator skips StandInSight once the survivor is dead. Until then, the
            // survivor is moved back into sight and the false result keeps the wait going.
            Assert.True(EngineLoop.RunUntil(() => survivor.LifeStatus.LifeState == LifeState.Dead || StandInSight(false), 600));
            GameScene.AssertNoErrors();
        }

        [Fact]
        public void A_gamer_leaves_the_table_for_the_arcade_then_the_bathroom_and_comes_back_each_time()
        {
            OpenRestaurant();
            // As in the jukebox test, the completed-ritual event is published first. Here it comes
            // before spawning the gamer party.
            Resources.Load<NetworkedEventConfig>("Rituals/EventRitualCompleted").Publish();
            EngineLoop.RunFrame();
            Object.FindAnyObjectByType<CustomerSpawner>().SpawnParty(Resources.Load<CustomerPartyType>("Restaurant/PartyGamer"));
            EngineLoop.RunFrame();
            var gamer = GameManager.NpcActors.Actors.Single(npc => npc.CustomerData.NpcProfile.UniqueId == "customer-profile-gamer");
            var arcade = GameObject.Find("Arcade").GetComponent<ActorInteractionDestination>();

            Assert.True(EngineLoop.RunUntil(() => gamer.CustomerData.IsSeated, 1200));
            var seat = gamer.CustomerData.Seat;
            Transform plate = seat.TableDropArea.transform;
            // The seat's plate shows the arcade and bathroom markers but not the jukebox marker.
            Assert.Equal((true, true, false), (plate.Find("Arcade").gameObject.activeSelf, plate.Find("Bathroom").gameObject.activeSelf, plate.Find("Jukebox").gameObject.activeSelf));
            // Passing null counts any occupant, so this waits for the gamer to reach the arcade.
            Assert.True(EngineLoop.RunUntil(() => arcade.IsOccupiedByAnotherActorThan(null), 900));
            Assert.Equal(Seat.OccupancyStatus.Away, seat.OccupantStatus);
            // A player looking down at the empty seat's plate is told its guest is away.
            GameManager.LocalPlayer.SetPosition(plate.position + new Vector3(0f, -plate.position.y, 0.8f));
            GameManager.LocalPlayer.SetRotation(Quaternion.LookRotation(-Vector3.forward));
            InputSystem.Set("<Mouse>/delta", new Vector2(0f, -45f));
            EngineLoop.RunFrames(2);
            // The mouse delta is zeroed again so the view stops turning.
            InputSystem.Set("<Mouse>/delta", Vector2.zero);
            EngineLoop.RunFrames(2);
            Assert.Equal((true, false), (plate.Find("Occupant/Unknown").gameObject.activeSelf, plate.Find("Occupant/Dead").gameObject.activeSelf));
            Assert.True(EngineLoop.RunUntil(() => gamer.CustomerData.IsSeated, 1200));
            // The gamer must come back to the same seat it left.
            Assert.Same(seat, gamer.CustomerData.Seat);
            Assert.False(arcade.IsOccupiedByAnotherActorThan(null));

            var sink = GameObject.Find("Sink").GetComponent<ActorInteractionDestination>();
            Assert.True(EngineLoop.RunUntil(() => sink.IsOccupiedByAnotherActorThan(null), 1500));
            // Unity's implicit bool conversion makes this pass only when no object named
            // ModestyMask is found.
            Assert.False(GameObject.Find("ModestyMask"));
            Assert.True(EngineLoop.RunUntil(() => gamer.CustomerData.IsSeated, 1200));
            GameScene.AssertNoErrors();
        }
    }
}
