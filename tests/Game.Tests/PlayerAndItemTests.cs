/*
 * Drives a single-player game with simulated keyboard, mouse and gamepad input. It checks movement
 * and looking, jumping and fall death, a moving platform and the camera, doors and portals, and
 * picking up, dropping and throwing items. It also checks knife harvesting, the airhorn, emotes,
 * chanting, outfits, money with the jukebox and the press, and the trash can and food spoiling.
 * Most tests begin through Start, which skips the intro. Props come either from GameScene layouts
 * spawned through the network runner or from plain GameObjects with box colliders used as floors
 * and walls. Many tests gather values into locals during the input sequence and assert them at the
 * end.
 */
using System.Linq;
using Bralezo.Scripts;
using Bralezo.Scripts.Audio;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.CharacterController.Abilities.Chant;
using Bralezo.Scripts.CharacterController.Abilities.Emote;
using Bralezo.Scripts.Gameplay.Characters;
using Bralezo.Scripts.Gameplay.Network.Characters.Player;
using Bralezo.Scripts.CharacterController.NPC;
using Bralezo.Scripts.CharacterController.Interactables;
using Bralezo.Scripts.Gameplay.Inventory.ItemUsage.UseActionImplementations.MoneyThrow;
using Bralezo.Scripts.Gameplay.RestaurantDomain;
using Bralezo.Scripts.Gameplay.RestaurantDomain.PressMachine;
using Bralezo.Scripts.Gameplay;
using Bralezo.Scripts.Gameplay.Health;
using Bralezo.Scripts.Gameplay.Inventory;
using Bralezo.Scripts.Menus.EmoteMenu;
using Bralezo.Scripts.Menus.Popups.Implementations;
using GodspearP.UIElements;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using Assert = Xunit.Assert;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>
    /// All helpers are static and hold no state between tests; each test starts its own game.
    /// </summary>
    public class PlayerAndItemTests
    {
        /// <summary>
        /// Starts a single-player game and skips the intro postcard, which holds the character controls while open.
        /// </summary>
        private static PlayerActor Start()
        {
            GameScene.StartSinglePlayer();
            GameScene.SkipIntro();
            // One more frame after skipping the intro before the player is handed back.
            EngineLoop.RunFrames(1);
            return GameManager.LocalPlayer;
        }

        [Fact]
        public void Keys_and_mouse_move_turn_sprint_and_crouch_the_player()
        {
            PlayerActor player = Start();
            // A PlayerCamera layout is instantiated locally so its camera transform can be
            // compared with the player's look and position.
            Transform camera = Object.Instantiate(GameScene.Layout("PlayerCamera")).GetComponentInChildren<Camera>().transform;
            Vector3 start = player.transform.position;

            InputSystem.Press("<Keyboard>/w");
            EngineLoop.RunFrames(30);
            // Distance walked along +z in 30 frames of W.
            float walked = player.transform.position.z - start.z;
            bool animatedMoving = player.Animator.GetBool("Moving");
            InputSystem.Press("<Keyboard>/leftShift");
            EngineLoop.RunFrames(30);
            // Extra distance covered in the next 30 frames with shift held as well.
            float sprinted = player.transform.position.z - start.z - walked;
            InputSystem.Release("<Keyboard>/leftShift");
            InputSystem.Release("<Keyboard>/w");
            // Delta (30, -10) turns into a look rotation of (10, 30). The first component is
            // pitch, the negated y delta, and the second is yaw, the x delta.
            InputSystem.Set("<Mouse>/delta", new Vector2(30f, -10f));
            InputSystem.Press("<Keyboard>/leftCtrl");
            EngineLoop.RunFrames(5);

            Assert.True(walked > 0.5f, $"walked {walked}");
            Assert.True(animatedMoving);
            // Sprinting has to cover at least 30% more ground than walking in the same 30 frames.
            Assert.True(sprinted > walked * 1.3f, $"walked {walked}, sprinted {sprinted}");
            Assert.Equal(new Vector2(10f, 30f), player.KCC.GetLookRotation());
            Assert.True(player.IsCrouching);

            // Standing still, the camera faces where the player looks.
            InputSystem.Set("<Mouse>/delta", new Vector2(-10f, 20f));
            EngineLoop.RunFrames(60);
            Assert.Equal(new Vector2(-10f, 20f), player.KCC.GetLookRotation());
            Assert.True(Quaternion.Angle(Quaternion.Euler(350f, 20f, 0f), camera.rotation) < 0.1f, camera.eulerAngles.ToString());
            GameScene.AssertNoErrors();
        }
    
        [Fact]
        public void Jump_lifts_the_player_and_only_a_long_fall_kills_it()
        {
            PlayerActor player = Start();
            var floor = new GameObject("Floor");
            // A 100 by 100 floor, one unit thick and centred at y -0.5, so its top face is at y 0.
            floor.AddComponent<BoxCollider>();
            floor.transform.localScale = new Vector3(100f, 1f, 100f);
            floor.transform.position = new Vector3(0f, -0.5f, 0f);

            InputSystem.Press("<Keyboard>/space");
            float peak = 0f;
            // Tracks the highest y reached and stops once the player has risen and is grounded
            // again, or after 300 frames.
            EngineLoop.RunUntil(() =>
            {
                peak = Mathf.Max(peak, player.transform.position.y);
                return peak > 0f && player.KCC.Data.IsGrounded;
            }, 300);
            InputSystem.Release("<Keyboard>/space");
            // A drop from 10 m must leave the player alive, while a drop from 30 m must kill it.
            player.SetPosition(new Vector3(0f, 10f, 0f));
            EngineLoop.RunFrames(120);
            LifeState afterShortFall = player.LifeStatus.LifeState;
            player.SetPosition(new Vector3(0f, 30f, 0f));
            EngineLoop.RunFrames(180);

            Assert.True(peak > 0f);
            Assert.Equal(LifeState.Alive, afterShortFall);
            Assert.Equal(LifeState.Dead, player.LifeStatus.LifeState);
        }
    
        [Fact]
        public void A_player_knocked_dead_mid_fall_and_revived_on_the_ground_stays_alive()
        {
            PlayerActor player = Start();
            var floor = new GameObject("Floor");
            floor.AddComponent<BoxCollider>();
            floor.transform.localScale = new Vector3(100f, 1f, 100f);
            floor.transform.position = new Vector3(0f, -0.5f, 0f);

            player.SetPosition(new Vector3(0f, 60f, 0f));
            // Falls from 60 m until below 20 m, is killed mid-fall, then is placed just above the
            // floor and revived. The landing must not kill it a second time.
            EngineLoop.RunUntil(() => player.transform.position.y < 20f, 300);
            player.LifeStatus.RequestLifeStateChange(player.Object, LifeState.Dead);
            EngineLoop.RunFrames(5);
            player.SetPosition(new Vector3(0f, 0.1f, 0f));
            player.LifeStatus.RequestLifeStateChange(player.Object, LifeState.Alive);
            EngineLoop.RunFrames(60);

            Assert.Equal(LifeState.Alive, player.LifeStatus.LifeState);
        }

        [Fact]
        public void A_moving_platform_moves_along_its_offset_and_the_camera_follows_the_player_and_zooms()
        {
            PlayerActor player = Start();
            // The platform and the player both start at (-20, 0, -20), so the player rides the
            // platform.
            Transform platform = GameManager.Runner.Spawn(GameScene.Layout("MovingPlatform"), new Vector3(-20f, 0f, -20f)).transform;
            player.SetPosition(new Vector3(-20f, 0f, -20f));
            Camera camera = Object.Instantiate(GameScene.Layout("PlayerCamera")).GetComponentInChildren<Camera>();
            InputSystem.Press("<Keyboard>/z");
            EngineLoop.RunFrames(60);

            // In 60 frames the platform must stay on x -20 and move along +z by between 0.1 and 6
            // units.
            Assert.Equal(-20f, platform.position.x, 3);
            Assert.InRange(platform.position.z, -19.9f, -14f);
            // With Z held, the camera must stay within 0.2 of the camera handle and end at a field
            // of view of 60.
            Assert.True(Vector3.Distance(camera.transform.position, player.transform.Find("CameraHandle").position) < 0.2f);
            Assert.Equal(60f, camera.fieldOfView, 1);
        }

        [Fact]
        public void The_interact_key_opens_and_closes_a_door_and_a_portal_moves_the_player()
        {
            PlayerActor player = Start();
            // The door is spawned 2 m ahead of the player along +z, within reach of E.
            Animator door = GameManager.Runner.Spawn(GameScene.Layout("Door"), new Vector3(-20f, 0f, -18f)).GetComponent<Animator>();
            player.SetPosition(new Vector3(-20f, 0f, -20f));
            EngineLoop.RunFrames(2);
            GameScene.Tap("<Keyboard>/e");
            EngineLoop.RunFrames(30);
            // Read 30 frames after the first tap, before the second tap closes the door again.
            bool opened = door.GetBool("Open");
            GameScene.Tap("<Keyboard>/e");

            Assert.True(opened);
            Assert.False(door.GetBool("Open"));

            // The portals are spawned far from the door and the player starts 1 m ahead of them.
            // Walking forward until x passes -35 must land the player on PortalB's Arrival x.
            Transform portals = GameManager.Runner.Spawn(GameScene.Layout("Portals"), new Vector3(-40f, 0f, -40f)).transform;
            player.SetPosition(new Vector3(-40f, 0f, -39f));
            InputSystem.Press("<Keyboard>/w");
            EngineLoop.RunUntil(() => player.transform.position.x > -35f, 120);
            InputSystem.Release("<Keyboard>/w");

            Assert.Equal(portals.Find("PortalB/Arrival").position.x, player.transform.position.x);
        }

        [Fact]
        public void The_player_picks_an_item_up_drops_it_and_throws_it_harder_the_longer_the_key_is_held()
        {
            PlayerActor player = Start();
            player.SetPosition(new Vector3(-20f, 0f, -20f));
            // The bread hangs 1.5 m ahead at hand height, where tapping F picks it up.
            Item bread = Spawn("Rituals/BreadItem", new Vector3(-20f, 1.6f, -18.5f));

            GameScene.Tap("<Keyboard>/f");
            Item heldAfterPickup = player.Inventory.HeldItem;
            Vector3 inHand = bread.transform.position;
            GameScene.Tap("<Keyboard>/q");
            // A tap of Q drops the bread: it leaves the hand at under 2 units a second.
            float dropSpeed = bread.RigidBody.linearVelocity.magnitude;
            bool heldAfterDrop = bread.IsHeld;
            // The bread is put back in front of the player and picked up again for a throw.
            bread.SetPositionAndRotation(new Vector3(-20f, 1.6f, -18.5f), Quaternion.identity);
            EngineLoop.RunFrames(2);
            GameScene.Tap("<Keyboard>/f");
            // Q held for 150 frames charges the throw. The speed asserted below is 12 to one
            // decimal place, so it has to land between 11.95 and 12.05.
            InputSystem.Press("<Keyboard>/q");
            EngineLoop.RunFrames(150);
            InputSystem.Release("<Keyboard>/q");
            EngineLoop.RunFrames(5);

            Assert.Same(bread, heldAfterPickup);
            // While held, the bread sits exactly on the RightHand child.
            Assert.Equal(player.transform.Find("RightHand").position, inHand);
            Assert.False(heldAfterDrop);
            Assert.InRange(dropSpeed, 0f, 2f);
            Assert.Null(player.Inventory.HeldItem);
            Assert.Equal(12f, bread.RigidBody.linearVelocity.magnitude, 1);
        }

        [Fact]
        public void The_player_cannot_pick_an_item_up_through_a_wall()
        {
            PlayerActor player = Start();
            player.SetPosition(new Vector3(-20f, 0f, -20f));
            Spawn("Rituals/BreadItem", new Vector3(-20f, 1.6f, -18.5f));
            var wall = new GameObject("Wall");
            wall.AddComponent<BoxCollider>();
            wall.transform.localScale = new Vector3(3f, 3f, 0.1f);
            // A 3 by 3 wall, 0.1 thick, at z -19.2, between the player at z -20 and the bread at z
            // -18.5.
            wall.transform.position = new Vector3(-20f, 1.6f, -19.2f);
            EngineLoop.RunFrames(2);

            GameScene.Tap("<Keyboard>/f");

            Assert.Null(player.Inventory.HeldItem);
        }

        [Fact]
        public void Holding_use_with_a_knife_on_a_knocked_out_customer_harvests_it_once_the_harvest_time_is_up()
        {
            PlayerActor player = Start();
            NpcActor customer = FaceSeatedCustomer(player);
            // The player knocks the seated customer out, then picks up a knife spawned in front of
            // it at hand height.
            customer.LifeStatus.RequestLifeStateChange(player.Object, LifeState.KnockedOut);
            Spawn("Items/KnifeItem", player.transform.position + Vector3.up * 1.6f + player.transform.forward * 0.5f);
            GameScene.Tap("<Keyboard>/f");

            InputSystem.Press("<Mouse>/leftButton");
            EngineLoop.RunFrames(30);
            // Still knocked out after 30 frames of use; dead after 80, and the customer must have
            // left four body-part items.
            LifeState halfway = customer.LifeStatus.LifeState;
            EngineLoop.RunFrames(50);
            InputSystem.Release("<Mouse>/leftButton");

            Assert.Equal(LifeState.KnockedOut, halfway);
            Assert.Equal(LifeState.Dead, customer.LifeStatus.LifeState);
            Assert.Equal(4, GameManager.Items.ActiveItems.Count(item => item.Data.UniqueId == "body-part"));
        }

        [Fact]
        public void A_held_airhorn_honks_and_shakes_the_camera_for_at_least_its_minimum_time()
        {
            PlayerActor player = Start();
            Transform camera = Object.Instantiate(GameScene.Layout("PlayerCamera")).GetComponentInChildren<Camera>().transform;
            player.SetPosition(new Vector3(-20f, 0f, -20f));
            // The sound event found on the spawned airhorn is what the test checks for playing.
            BaseSoundEvent honk = Spawn("Items/AirhornItem", new Vector3(-20f, 1.6f, -19f)).GetComponentInChildren<BaseSoundEvent>();
            GameScene.Tap("<Keyboard>/f");

            float shake = 0f;
            InputSystem.Press("<Mouse>/leftButton");
            EngineLoop.RunFrames(3);
            InputSystem.Release("<Mouse>/leftButton");
            // Records the largest camera offset over the 10 frames after release, since the shake
            // moves the camera's local position away from zero.
            for (int frame = 0; frame < 10; frame++)
            {
                EngineLoop.RunFrame();
                shake = Mathf.Max(shake, camera.localPosition.magnitude);
            }

            // Still honking after a three-frame press, because the sound plays for at least its
            // minimum time.
            bool honkingAfterRelease = honk.IsPlaying();
            EngineLoop.RunFrames(30);

            Assert.True(honkingAfterRelease);
            Assert.True(shake > 0.01f, $"shake {shake}");
            // 30 frames later the honk has stopped and the camera is back at its local origin.
            Assert.False(honk.IsPlaying());
            Assert.Equal(Vector3.zero, camera.localPosition);
        }

        [Fact]
        public void The_emote_wheel_opens_while_standing_and_its_chosen_slice_plays_that_emote()
        {
            PlayerActor player = Start();
            EmoteMenuPanel wheel = Object.FindAnyObjectByType<EmoteMenuPanel>();
            ActorEmoteAbility emote = player.GetComponent<ActorEmoteAbility>();
            InputSystem.Press("<Keyboard>/w");
            EngineLoop.RunFrames(10);
            InputSystem.Press("<Keyboard>/t");
            EngineLoop.RunFrames(2);
            // Read after walking for 10 frames: the wheel must not open while the player moves.
            bool openedWhileWalking = wheel.IsOpen;
            InputSystem.Release("<Keyboard>/t");
            InputSystem.Release("<Keyboard>/w");
            // Waits up to 120 frames until the ability allows emoting again once walking stops.
            EngineLoop.RunUntil(() => emote.AllowedToEmote, 120);

            InputSystem.Press("<Keyboard>/t");
            EngineLoop.RunFrames(2);
            bool opened = wheel.IsOpen;
            // The left stick pointing down selects a slice. Single throws unless exactly one slice
            // is selected.
            InputSystem.Set("<Gamepad>/leftStick", new Vector2(0f, -1f));
            EngineLoop.RunFrames(2);
            EmoteSlice chosen = wheel.SpawnedEmoteSlices.Single(slice => slice.Slice.IsSelected).Slice;
            // Releasing T closes the wheel and plays the chosen slice's emote, whose index must
            // reach both the ability and the animator.
            InputSystem.Release("<Keyboard>/t");
            InputSystem.Set("<Gamepad>/leftStick", Vector2.zero);
            EngineLoop.RunFrames(5);

            Assert.False(openedWhileWalking);
            Assert.True(opened);
            Assert.False(wheel.IsOpen);
            Assert.True(emote.IsAbilityActive);
            Assert.Equal(chosen.Config.EmoteIndex, emote.CurrentEmoteId);
            Assert.Equal(chosen.Config.EmoteIndex, player.Animator.GetInteger("EmoteId"));
            Assert.True(GameManager.Input.IsCharacterControlsEnabled);
        }

        [Fact]
        public void An_emote_picked_while_walking_does_not_play_but_picking_it_again_standing_does()
        {
            PlayerActor player = Start();
            ActorEmoteAbility emote = player.GetComponent<ActorEmoteAbility>();
            InputSystem.Press("<Keyboard>/w");
            EngineLoop.RunFrames(10);
            // Emote 1 is requested directly while walking and must not start.
            emote.SetEmoteInput(1);
            EngineLoop.RunFrames(3);
            bool startedWhileWalking = emote.IsAbilityActive;
            InputSystem.Release("<Keyboard>/w");
            EngineLoop.RunUntil(() => emote.AllowedToEmote, 120);

            // The same emote asked for again while standing still does start.
            emote.SetEmoteInput(1);
            EngineLoop.RunFrames(5);

            Assert.False(startedWhileWalking);
            Assert.True(emote.IsAbilityActive);
        }

        [Fact]
        public void Chanting_at_a_customer_hypnotises_it_until_the_chant_stops_and_a_chant_vial_forces_a_chant()
        {
            PlayerActor player = Start();
            NpcActor customer = FaceSeatedCustomer(player);
            ActorChantAbility chant = player.GetComponent<ActorChantAbility>();

            InputSystem.Press("<Mouse>/rightButton");
            EngineLoop.RunFrames(60);
            // Read while the right button is held; releasing it must clear both the flag and its
            // status marker.
            bool hypnotised = customer.HasFlag(NpcBehaviourFlags.Hypnotized);
            bool marked = customer.transform.Find("StatusEffects/Hypnotized").gameObject.activeSelf;
            InputSystem.Release("<Mouse>/rightButton");
            EngineLoop.RunFrames(5);

            Assert.True(hypnotised && marked);
            Assert.False(customer.HasFlag(NpcBehaviourFlags.Hypnotized));
            Assert.False(customer.transform.Find("StatusEffects/Hypnotized").gameObject.activeSelf);
            // The chant then has a cooldown, which must end within 600 frames.
            Assert.False(chant.CanStartAbility());
            Assert.True(EngineLoop.RunUntil(() => chant.CanStartAbility(), 600));

            // Using a chant vial is consumed and forces a chant. A right tap afterwards must leave
            // the chant running and the customer hypnotised.
            Item vial = Spawn("Items/ChantVialItem", player.transform.position + Vector3.up * 1.6f + player.transform.forward * 0.5f);
            GameScene.Tap("<Keyboard>/f");
            GameScene.Tap("<Mouse>/leftButton");
            Assert.True(EngineLoop.RunUntil(() => chant.IsAbilityActive, 180));
            EngineLoop.RunFrames(30);
            GameScene.Tap("<Mouse>/rightButton");

            Assert.True(vial == null);
            Assert.True(chant.IsAbilityActive);
            Assert.True(customer.HasFlag(NpcBehaviourFlags.Hypnotized));
        }

        [Fact]
        public void The_player_wears_its_outfit_colours_and_switching_outfit_takes_the_next_one()
        {
            // Boots with the Shortcuts object, which is found later for its PlayerRefActions.
            GameScene.Boot(false, "Shortcuts");
            GameScene.PlaySinglePlayer();
            PlayerActor player = GameManager.LocalPlayer;
            Material robe = player.transform.Find("Model/Robe").GetComponent<Renderer>().material;
            PlayerOutfitsCollection outfits = Resources.Load<PlayerOutfitsCollection>("PlayerOutfits");
            int first = player.Customization.CurrentColorId;
            // Robe colour as worn before switching, read from the material's _Main_Color property.
            Color worn = robe.GetColor(Shader.PropertyToID("_Main_Color"));

            GameScene.Find("Shortcuts").GetComponent<PlayerRefActions>().SwitchOutfit(GameManager.Runner.LocalPlayer);
            EngineLoop.RunFrames(2);

            Assert.Equal(outfits[first].RobeColor, worn);
            // The next outfit wraps around: for example, with 4 colours, id 3 is followed by 0.
            Assert.Equal((first + 1) % outfits.Colors.Count, player.Customization.CurrentColorId);
            Assert.Equal(outfits[player.Customization.CurrentColorId].RobeColor, robe.GetColor(Shader.PropertyToID("_Main_Color")));
        }

        [Fact]
        public void Money_thrown_at_the_jukebox_plays_it_and_the_press_merges_two_bills_into_one_with_both_charges()
        {
            PlayerActor player = Start();
            Jukebox jukebox = Object.FindAnyObjectByType<Jukebox>();
            // The player stands 2 m in front of the jukebox and throws the bill at it; the bill is
            // used up and the hand is empty.
            player.SetPosition(jukebox.transform.position + new Vector3(0f, 0f, -2f));
            Item bill = Spawn("Restaurant/MoneyItem", player.transform.position + new Vector3(0f, 1.6f, 0.5f));
            GameScene.Tap("<Keyboard>/f");
            GameScene.Tap("<Mouse>/leftButton");
            EngineLoop.RunFrames(90);

            Assert.True(jukebox.IsPlaying);
            Assert.True(bill == null);
            Assert.Null(player.Inventory.HeldItem);

            ItemPressMachine press = Object.FindAnyObjectByType<ItemPressMachine>();
            // One bill is laid on each deposit, then the player stands half a metre before each
            // lever in turn and taps E.
            Spawn("Restaurant/MoneyItem", press.transform.Find("LeftDeposit").position);
            Spawn("Restaurant/MoneyItem", press.transform.Find("RightDeposit").position);
            foreach (string lever in new[] { "LeftLever", "RightLever" })
            {
                Vector3 at = press.transform.Find(lever).position;
                player.SetPosition(new Vector3(at.x, 0f, at.z - 0.5f));
                EngineLoop.RunFrames(5);
                GameScene.Tap("<Keyboard>/e");
            }

            // The first bill was already destroyed, so one remaining MoneyThrowItemAction means
            // the two bills merged; its 2 charges are both bills' charges.
            Assert.True(EngineLoop.RunUntil(() => Object.FindObjectsByType<MoneyThrowItemAction>().Length == 1, 400));
            Assert.Equal(2, Object.FindAnyObjectByType<MoneyThrowItemAction>().RemainingCharges);
            GameScene.AssertNoErrors();
        }

        [Fact]
        public void Money_dropped_as_its_throw_starts_falls_without_an_error()
        {
            PlayerActor player = Start();
            Item bill = Spawn("Restaurant/MoneyItem", player.transform.position + new Vector3(0f, 1.6f, 0.5f));
            GameScene.Tap("<Keyboard>/f");
            Item held = player.Inventory.HeldItem;
            // The drop key lets go on release, here in the same frame as the throw starts, before its delay is up.
            InputSystem.Press("<Keyboard>/q");
            EngineLoop.RunFrames(5);
            InputSystem.Press("<Mouse>/leftButton");
            InputSystem.Release("<Keyboard>/q");
            EngineLoop.RunFrames(5);
            InputSystem.Release("<Mouse>/leftButton");
            EngineLoop.RunFrames(90);

            Assert.Same(bill, held);
            Assert.False(bill.IsHeld);
            GameScene.AssertNoErrors();
        }

        [Fact]
        public void The_trash_can_takes_what_it_may_and_shoots_out_the_rest_and_a_finished_ritual_spoils_food_outside_the_freezer()
        {
            PlayerActor player = Start();
            // A kitchen layout is spawned away from the restaurant so its trash can and freezer
            // can be used on their own.
            Transform kitchen = GameManager.Runner.Spawn(GameScene.Layout("Kitchen"), new Vector3(-30f, 0f, 10f)).transform;
            Vector3 trashcan = kitchen.Find("Trashcan").position;
            player.SetPosition(trashcan + new Vector3(0f, 0f, -1.2f));
            Item meat = Spawn("Items/MeatItem", player.transform.position + new Vector3(0f, 1.6f, 0.4f));
            GameScene.Tap("<Keyboard>/f");
            // The meat thrown into the trash can is taken, while a cleaver put inside is shot out
            // at 4 along the Shoot child's forward axis.
            GameScene.Tap("<Mouse>/leftButton");
            Item cleaver = Spawn("Items/CleaverItem", kitchen.Find("Trashcan/Inside").position);
            EngineLoop.RunFrames(60);

            Assert.True(meat == null);
            Assert.Equal(4f, Vector3.Dot(cleaver.RigidBody.linearVelocity, kitchen.Find("Trashcan/Shoot").forward), 2);

            // One piece of meat goes inside the freezer and one outside, 2 m from the kitchen.
            Item frozen = Spawn("Items/MeatItem", kitchen.Find("Freezer/Inside").position);
            Item spoiling = Spawn("Items/MeatItem", kitchen.position + new Vector3(2f, 0f, 0f));
            // A debug ritual is started and then marked completed. Only the meat outside the
            // freezer must be gone afterwards.
            GameManager.Ritual.DebugStartRitual(1, Bralezo.Scripts.Utils.Gods.GoldenFreye);
            Assert.True(EngineLoop.RunUntil(() => GameManager.Ritual.CurrentRitualNumber == 1, 600));
            EngineLoop.RunFrames(60);
            GameManager.Instance.GameStateManager.UpdateGameState(GameStateManager.GameState.RitualCompleted);
            EngineLoop.RunFrames(120);

            Assert.True(spoiling == null);
            Assert.False(frozen == null);
        }

        /// <summary>
        /// Opens the restaurant with its sign, waits for a customer to sit down and stands the player a metre from it,
        /// facing it.
        /// </summary>
        private static NpcActor FaceSeatedCustomer(PlayerActor player)
        {
            // The ritual state comes first; the sign is tapped from half a metre before it.
            GameManager.Instance.GameStateManager.UpdateGameState(GameStateManager.GameState.RitualInProgress);
            Transform sign = Object.FindAnyObjectByType<OpenCloseSign>().transform;
            player.SetPosition(new Vector3(sign.position.x, 0f, sign.position.z - 0.5f));
            EngineLoop.RunFrames(5);
            GameScene.Tap("<Keyboard>/e");
            // Waits up to 1500 frames for any customer to be seated.
            Assert.True(EngineLoop.RunUntil(() => GameManager.NpcActors.Actors.Any(npc => npc.CustomerData.IsSeated), 1500));
            NpcActor customer = GameManager.NpcActors.Actors.First(npc => npc.CustomerData.IsSeated);
            // Horizontal direction to the customer; the player is set one metre short of it at y 0
            // and faces it.
            Vector3 toCustomer = Vector3.Scale(customer.transform.position - player.transform.position, new Vector3(1f, 0f, 1f)).normalized;
            player.SetPosition(customer.transform.position - toCustomer + Vector3.down * customer.transform.position.y);
            player.SetRotation(Quaternion.LookRotation(toCustomer));
            EngineLoop.RunFrames(2);
            return customer;
        }

        /// <summary>
        /// Loads a prefab by resource path and spawns it through the runner. It runs two frames, so
        /// the item is in place before the test reaches for it.
        /// </summary>
        private static Item Spawn(string prefab, Vector3 position)
        {
            Item item = GameManager.Runner.Spawn(Resources.Load<GameObject>(prefab), position).GetComponent<Item>();
            EngineLoop.RunFrames(2);
            return item;
        }
    }
}
