using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.Gameplay;
using Bralezo.Scripts.Menus.Popups.Implementations;
using GodspearP.UIElements;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using Assert = Xunit.Assert;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    public class PlayerAndItemTests
    {
        /// <summary>
        /// Starts a single-player game and skips the intro postcard, which holds the character controls while open.
        /// </summary>
        private static PlayerActor Start()
        {
            GameScene.StartSinglePlayer();
            EngineLoop.RunUntil(() => Object.FindAnyObjectByType<IntroPopup>()?.IsOpen == true, 600);
            GameObject.Find("SkipButton").GetComponent<ClickableElement>().Click();
            EngineLoop.RunFrames(2);
            return GameManager.LocalPlayer;
        }

        [Fact]
        public void Keys_and_mouse_move_turn_sprint_and_crouch_the_player()
        {
            PlayerActor player = Start();
            Vector3 start = player.transform.position;

            InputSystem.Press("<Keyboard>/w");
            EngineLoop.RunFrames(30);
            float walked = player.transform.position.z - start.z;
            InputSystem.Press("<Keyboard>/leftShift");
            EngineLoop.RunFrames(30);
            float sprinted = player.transform.position.z - start.z - walked;
            InputSystem.Release("<Keyboard>/leftShift");
            InputSystem.Release("<Keyboard>/w");
            InputSystem.Set("<Mouse>/delta", new Vector2(30f, -10f));
            InputSystem.Press("<Keyboard>/leftCtrl");
            EngineLoop.RunFrames(5);

            Assert.True(walked > 0.5f, $"walked {walked}");
            Assert.True(sprinted > walked * 1.3f, $"walked {walked}, sprinted {sprinted}");
            Assert.Equal(new Vector2(10f, 30f), player.KCC.GetLookRotation());
            Assert.True(player.IsCrouching);
        }
    }
}
