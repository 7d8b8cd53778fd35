/*
 * Exercises the settings menu, its saved preferences and the in-game HUD in a booted game. Each
 * test boots or starts a single-player run and lays out a named UI ("Settings", "PlayerCamera",
 * "Popups") with GameScene.LayOut. It then drives that UI through clicks, slider and dropdown
 * values or simulated input, and steps EngineLoop frames before asserting. Persistence tests make
 * changes, reboot with restart: true, and check that the values come back from PlayerPrefs. Small
 * helpers find components by transform path, read hint rows and bus volumes, and locate the HUD as
 * the root of the pause menu, so every element is reached by its hierarchy path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bralezo.Scripts;
using Bralezo.Scripts.GameSettings;
using Bralezo.Scripts.Utils;
using Bralezo.Scripts.Utils.UI;
using Bralezo.Scripts.Gameplay;
using FMOD;
using Bralezo.Scripts.Input.ControlRebinding.UI;
using Bralezo.Scripts.CharacterController.NPC;
using Bralezo.Scripts.Gameplay.Inventory;
using Bralezo.Scripts.Gameplay.LocalPlayer;
using Bralezo.Scripts.Gameplay.UI;
using Bralezo.Scripts.Gameplay.UI.PlayerActions.Controls;
using Bralezo.Scripts.Audio.VoiceChat;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.Menus.PauseMenu;
using Bralezo.Scripts.Menus.PlayerList;
using Bralezo.Scripts.Menus.SettingsMenu;
using Bralezo.Scripts.Theme;
using Fusion;
using Bralezo.Scripts.Menus.Popups;
using Bralezo.Scripts.Menus.Popups.Implementations;
using GodspearP.UIElements;
using HighlightPlus;
using Photon.Voice.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using Xunit;
using Assert = Xunit.Assert;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    public class SettingsAndHudTests
    {
        /// <summary>
        /// Resolves a child by its slash-separated path under root and returns its T component; a
        /// wrong path fails with a null reference rather than an assertion.
        /// </summary>
        private static T Find<T>(GameObject root, string path) => root.transform.Find(path).GetComponent<T>();

        /// <summary>
        /// Calls Click directly on the ClickableElement found at that path.
        /// </summary>
        private static void Click(GameObject root, string path) => Find<ClickableElement>(root, path).Click();

        [Fact]
        public void Settings_panel_changes_are_kept_after_a_restart()
        {
            GameScene.Boot();
            GameObject menu = GameScene.LayOut("Settings");
            Click(menu, "SettingsButton");
            Assert.True(Find<BaseUIPanel>(menu, "SettingsPanel/Game").IsOpen);

            // Set straight on the slider; the label below shows it rounded to a whole number, so
            // 2.6 reads "3" while the stored value stays 2.6, as the check after the restart
            // shows.
            Find<Slider>(menu, "SettingsPanel/Game/Sensitivity").value = 2.6f;
            Click(menu, "SettingsPanel/Game/ColorBlind");
            Click(menu, "SettingsPanel/GraphicsTab");
            // One frame lets the value label and the decal material catch up before they are read.
            EngineLoop.RunFrame();
            Assert.Equal("3", Find<TMP_Text>(menu, "SettingsPanel/Game/Sensitivity/Value").text);
            // Turning the color-blind option on swaps the blood decal to its color-blind material
            // right away.
            Assert.Equal("BloodDecalColorBlind", Find<DecalProjector>(menu, "BloodDecal").material.name);
            Assert.True(Find<BaseUIPanel>(menu, "SettingsPanel/Graphics").IsOpen);
            Assert.False(Find<BaseUIPanel>(menu, "SettingsPanel/Game").IsOpen);
            // With the Quality control selected, pressing the right arrow must open the Audio tab.
            EventSystem.current.SetSelectedGameObject(menu.transform.Find("SettingsPanel/Graphics/Quality").gameObject);
            InputSystem.PressAndRelease("<Keyboard>/rightArrow");
            EngineLoop.RunFrame();
            Assert.True(Find<BaseUIPanel>(menu, "SettingsPanel/Audio").IsOpen);

            // Reboots as a restart so only what was saved survives; the menu has to be laid out
            // again.
            GameScene.Boot(restart: true);
            menu = GameScene.LayOut("Settings");
            Assert.Equal(2.6f, Find<Slider>(menu, "SettingsPanel/Game/Sensitivity").value);
            Assert.True(Find<ToggleableElement>(menu, "SettingsPanel/Game/ColorBlind").IsToggledOn);
            Assert.Equal("BloodDecalColorBlind", Find<DecalProjector>(menu, "BloodDecal").material.name);
            GameScene.AssertNoErrors();
        }
    
        /// <summary>
        /// A saved preset id that no longer exists must fall back to DefaultGraphics.
        /// </summary>
        [Theory]
        [InlineData("LowGraphics", "LowGraphics")]
        [InlineData("RemovedPreset", "DefaultGraphics")]
        public void Saved_settings_of_each_kind_load_over_the_defaults(string savedGraphics, string loadedGraphics)
        {
            GameScene.Boot();
            // Written straight to PlayerPrefs under the dev_ keys, so the restart reads them in
            // place of the defaults.
            PlayerPrefs.SetString("dev_GraphicsSettings", savedGraphics);
            PlayerPrefs.SetInt("dev_MicrophoneMode", (int)MicrophoneMode.PushToMute);
            PlayerPrefs.SetInt("dev_ShowPlayerNames", 0);
            PlayerPrefs.SetString("dev_DisplayResolution", "1280x720");

            GameScene.Boot(restart: true);
            LocalGameSettingsValues settings = LocalGameSettings.RuntimeSettings;
            Assert.Equal(loadedGraphics, settings.GraphicsSettings.Value.UniqueId);
            Assert.Equal(MicrophoneMode.PushToMute, settings.MicrophoneMode.Value);
            Assert.False(settings.ShowPlayerNames);
            Assert.Equal("1280x720", settings.DisplayResolution.Value);
            // Field of view is not written above, so it must keep its default of 90.
            Assert.Equal(90f, settings.CameraFieldOfView.Value);
        }

        [Fact]
        public void Graphics_and_resolution_choices_are_applied_to_camera_and_display()
        {
            GameScene.Boot();
            // Three modes but two sizes: the two 1920x1080 modes, at 60 and 144, must become one
            // dropdown entry, leaving two options.
            Screen.modes = new[] { Mode(1920, 1080, 60), Mode(1920, 1080, 144), Mode(1280, 720, 60) };
            GameObject menu = GameScene.LayOut("Settings");
            var cameraData = Find<Camera>(menu, "Camera").GetUniversalAdditionalCameraData();
            Assert.True(cameraData.renderShadows && cameraData.renderPostProcessing);
            // Before any change, shadows and post-processing are on and the frame rate target is
            // 240.
            Assert.Equal(240, Application.targetFrameRate);

            Click(menu, "SettingsButton");
            Click(menu, "SettingsPanel/GraphicsTab");
            var resolutions = Find<TMP_Dropdown>(menu, "SettingsPanel/Graphics/Resolution");
            Assert.Equal(new[] { "1920x1080", "1280x720" }, resolutions.options.Select(option => option.text));
            // Quality option 1 must set quality level 0 and the LowGraphics preset, turn off
            // shadows, post-processing and antialiasing, and save the preset id at once.
            Find<TMP_Dropdown>(menu, "SettingsPanel/Graphics/Quality").value = 1;
            // Option 1 in the two-entry list is 1280x720, which must reach the screen size.
            resolutions.value = 1;

            Assert.Equal(0, QualitySettings.level);
            Assert.False(cameraData.renderShadows || cameraData.renderPostProcessing);
            Assert.Equal(AntialiasingMode.None, cameraData.antialiasing);
            Assert.Equal((1280, 720), (Screen.width, Screen.height));
            Assert.Equal("LowGraphics", PlayerPrefs.GetString("dev_GraphicsSettings"));
        }

        [Fact]
        public void Volume_sliders_set_the_fmod_buses()
        {
            GameScene.Boot();
            GameObject menu = GameScene.LayOut("Settings");
            Click(menu, "SettingsButton");
            Click(menu, "SettingsPanel/AudioTab");
            Find<Slider>(menu, "SettingsPanel/Audio/Music").value = 0.2f;

            // Only the music bus takes the slider's 0.2; the master bus "bus:/" keeps 0.5.
            Assert.Equal(0.2f, Volume("bus:/Music"));
            Assert.Equal(0.5f, Volume("bus:/"));
        }

        [Fact]
        public void Microphone_choice_goes_to_the_voice_recorder_and_is_kept()
        {
            GameScene.Boot();
            FMOD.System.RecordDrivers.Clear();
            // Four record drivers: the loopback one and the one with no CONNECTED flag are left
            // out, giving Headset and Webcam; Webcam has the DEFAULT flag, so it is preselected at
            // index 1.
            FMOD.System.RecordDrivers.AddRange(new[] { ("Headset", DRIVER_STATE.CONNECTED), ("Speakers [loopback]", DRIVER_STATE.CONNECTED),
                ("Unplugged", (DRIVER_STATE)0), ("Webcam", DRIVER_STATE.CONNECTED | DRIVER_STATE.DEFAULT) });
            GameObject menu = GameScene.LayOut("Settings");
            Click(menu, "SettingsButton");
            Click(menu, "SettingsPanel/AudioTab");
            var microphones = Find<TMP_Dropdown>(menu, "SettingsPanel/Audio/Microphone");
            Assert.Equal(new[] { "Headset", "Webcam" }, microphones.options.Select(option => option.text));
            Assert.Equal(1, microphones.value);

            microphones.value = 0;
            Find<TMP_Dropdown>(menu, "SettingsPanel/Audio/MicrophoneMode").value = 1;
            // Choosing index 0 must hand the Headset device, with id 0, to the Recorder.
            Assert.Equal((0, "Headset"), (Find<Recorder>(menu, "Voice").MicrophoneDevice.IDInt, Find<Recorder>(menu, "Voice").MicrophoneDevice.Name));

            GameScene.Boot(restart: true);
            menu = GameScene.LayOut("Settings");
            Assert.Equal("Headset", Find<Recorder>(menu, "Voice").MicrophoneDevice.Name);
            // Mode index 1 is PushToTalk, and both the device and the mode are restored after the
            // restart.
            Assert.Equal(1, Find<TMP_Dropdown>(menu, "SettingsPanel/Audio/MicrophoneMode").value);
            Assert.Equal(MicrophoneMode.PushToTalk, LocalGameSettings.RuntimeSettings.MicrophoneMode.Value);
        }

        [Fact]
        public void Microphone_mode_decides_when_the_local_players_voice_is_sent()
        {
            GameScene.StartSinglePlayer();
            GameScene.SkipIntro();
            GameObject menu = GameScene.LayOut("Settings");
            var mode = Find<TMP_Dropdown>(menu, "SettingsPanel/Audio/MicrophoneMode");
            var recorder = GameManager.LocalPlayer.GetComponentInChildren<Recorder>();
            EngineLoop.RunFrame();
            // In the default mode the recorder transmits without any key held, and the
            // push-to-talk hint is hidden.
            Assert.True(recorder.TransmitEnabled);

            Assert.False(Hud().transform.Find("PushToTalk/Container").gameObject.activeSelf);
            mode.value = (int)MicrophoneMode.PushToTalk;
            EngineLoop.RunFrame();
            Assert.False(recorder.TransmitEnabled);
            // Switching to push-to-talk shows the hint as label and shortcut, and the recorder
            // stops sending until the key is held.
            Assert.Equal("push to talk: V", $"{Find<TMP_Text>(Hud(), "PushToTalk/Container/Label").text}: {Find<TMP_Text>(Hud(), "PushToTalk/Container/Shortcut").text}");
            // With V held, push-to-talk sends; switching to push-to-mute while V is still held
            // mutes, and releasing V sends again, so the same key state gives opposite results in
            // the two modes.
            InputSystem.Press("<Keyboard>/v");
            EngineLoop.RunFrame();
            Assert.True(recorder.TransmitEnabled);
            mode.value = (int)MicrophoneMode.PushToMute;
            EngineLoop.RunFrame();
            Assert.False(recorder.TransmitEnabled);
            InputSystem.Release("<Keyboard>/v");
            EngineLoop.RunFrame();
            Assert.True(recorder.TransmitEnabled);
        }

        [Fact]
        public void Rebinding_a_control_is_saved_and_restore_defaults_removes_it()
        {
            GameScene.StartSinglePlayer();
            GameObject menu = GameScene.LayOut("Settings");
            Click(menu, "SettingsButton");
            Click(menu, "SettingsPanel/ControlsTab");
            // Thirty frames let the controls tab build its rebind rows before they are read.
            EngineLoop.RunFrames(30);
            ControlRebindButton[] rows = menu.GetComponentsInChildren<ControlRebindButton>();
            Assert.Equal(new[] { "Jump: Space bar", "Interact: E" }, rows.Select(Shown));

            rows[0].RebindButton.Click();
            Assert.Equal("Press a key (Escape cancels)", Find<TMP_Text>(menu, "SettingsPanel/Controls/Overlay/Description").text);
            // Rebinding Jump to E, the key Interact already uses, closes the overlay and turns on
            // the conflict marker on every row, which here means both.
            InputSystem.CompleteRebind("<Keyboard>/e");
            Assert.False(Find<Transform>(menu, "SettingsPanel/Controls/Overlay").gameObject.activeSelf);
            Assert.Equal("Jump: E", Shown(rows[0]));
            Assert.True(rows.All(row => row.transform.Find("Conflict").gameObject.activeSelf));

            // The restart shows that the override was saved and reloaded.
            GameScene.StartSinglePlayer(restart: true);
            menu = GameScene.LayOut("Settings");
            Click(menu, "SettingsButton");
            Click(menu, "SettingsPanel/ControlsTab");
            rows = menu.GetComponentsInChildren<ControlRebindButton>();
            Assert.Equal("Jump: E", Shown(rows[0]));
            Click(menu, "SettingsPanel/Controls/RestoreDefaults");
            Assert.Equal("Jump: Space bar", Shown(rows[0]));
            // Restore defaults must also remove the override from the saved override string, not
            // only from the shown label.
            Assert.DoesNotContain("<Keyboard>/e", PlayerPrefs.GetString("dev_InputBindingOverrides"));
        }

        /// <summary>
        /// Formats a row as "Label: Shortcut", the same shape Hints produces.
        /// </summary>
        private static string Shown(ControlRebindButton row) =>
            $"{row.transform.Find("Label").GetComponent<TMP_Text>().text}: {row.transform.Find("Shortcut").GetComponent<TMP_Text>().text}";

        [Fact]
        public void Sensitivity_invert_field_of_view_and_head_bob_settings_act_on_the_player_view()
        {
            GameScene.StartSinglePlayer();
            GameScene.SkipIntro();
            GameObject camera = GameScene.LayOut("PlayerCamera");
            GameObject menu = GameScene.LayOut("Settings");
            EngineLoop.RunFrames(30);
            Transform head = GameManager.LocalPlayer.transform.Find("Head"), headbone = camera.transform.Find("Headbone");
            // Raising the head by 0.1 must move the camera's Headbone by 0.1, checked to two
            // decimal places.
            head.localPosition += new Vector3(0f, 0.1f, 0f);
            EngineLoop.RunFrames(30);
            Assert.Equal(0.1f, headbone.localPosition.magnitude, 2);
            Click(menu, "SettingsPanel/Game/HeadBob");
            head.localPosition += new Vector3(0f, 0.1f, 0f);
            EngineLoop.RunFrames(30);
            Assert.Equal(0.1f, headbone.localPosition.magnitude, 2);

            Find<Slider>(menu, "SettingsPanel/Game/Sensitivity").value = 2f;
            Find<Slider>(menu, "SettingsPanel/Game/FieldOfView").value = 100f;
            Click(menu, "SettingsPanel/Game/InvertY");
            // With sensitivity 2, the expected (-20, 60) equals (-10 × 2, 30 × 2): the vertical
            // then the horizontal delta scaled by the sensitivity, with the invert toggle clicked
            // above in effect.
            InputSystem.Set("<Mouse>/delta", new Vector2(30f, -10f));
            EngineLoop.RunFrames(5);
            Assert.Equal(new Vector2(-20f, 60f), GameManager.LocalPlayer.KCC.GetLookRotation());
            // The field-of-view slider value of 100 reaches the player camera directly.
            Assert.Equal(100f, Find<Camera>(camera, "Headbone/Camera").fieldOfView);
        }

        [Fact]
        public void Pause_key_opens_the_pause_menu_and_frees_the_cursor_until_resumed()
        {
            GameScene.StartSinglePlayer();
            GameObject hud = Hud();
            GameScene.SkipIntro();
            var pause = Find<PauseMenuPanel>(hud, "PauseMenu");

            // Escape opens the pause menu on its Main panel and unlocks the cursor.
            InputSystem.PressAndRelease("<Keyboard>/escape");
            EngineLoop.RunFrame();
            Assert.True(pause.IsOpen && Find<BaseUIPanel>(hud, "PauseMenu/Main").IsOpen);
            Assert.Equal(CursorLockMode.None, Cursor.lockState);
            // The invite and room-code entries are hidden in this single-player run.
            Assert.False(hud.transform.Find("PauseMenu/Main/Invite").gameObject.activeSelf);
            Assert.False(hud.transform.Find("PauseMenu/Main/RoomCode").gameObject.activeSelf);
            // One more frame before the selection check, so the panel's first selection is in
            // place.
            EngineLoop.RunFrame();
            var (resume, howToPlay) = (Find<Button>(hud, "PauseMenu/Main/Resume"), Find<Button>(hud, "PauseMenu/Main/HowToPlay"));
            Assert.Same(resume.gameObject, EventSystem.current.currentSelectedGameObject);
            // Moving down from Resume must lead to HowToPlay.
            Assert.Same(howToPlay, resume.FindSelectableOnDown());
            var navigation = Find<NavigationPanel>(hud, "PauseMenu/Main");
            // After keyboard use the panel does not reopen on the last selected button.
            Assert.False(navigation.ReOpenWithLastSelected);

            // Resuming closes the menu and locks the cursor again.
            Click(hud, "PauseMenu/Main/Resume");
            Assert.False(pause.IsOpen);
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);

            // With a gamepad in use, the menu's panels reopen on the button last chosen.
            InputSystem.PressAndRelease("<Gamepad>/start");
            EngineLoop.RunFrame();
            Assert.True(pause.IsOpen);
            Assert.True(navigation.ReOpenWithLastSelected);
            GameScene.AssertNoErrors();
        }

        [Fact]
        public void Room_code_shows_masked_in_a_hosted_game_and_is_revealed_and_copied()
        {
            GameScene.Boot();
            // The callback throws if hosting fails; the wait below allows up to 600 frames for the
            // local player to appear.
            BralezoLifeCycleManager.HostGame(() => throw new InvalidOperationException("Hosting failed."));
            Assert.True(EngineLoop.RunUntil(() => GameManager.LocalPlayer != null, 600));
            GameObject hud = Hud();
            InputSystem.PressAndRelease("<Keyboard>/escape");
            EngineLoop.RunFrame();
            string code = GameManager.Runner.SessionInfo.Name;
            var shown = Find<TMP_Text>(hud, "PauseMenu/Main/RoomCode/Code");
            // The room code starts masked as six asterisks.
            Assert.Equal("******", shown.text);

            // Copy puts the real code on the clipboard even while it is shown masked.
            Click(hud, "PauseMenu/Main/RoomCode/Copy");
            Assert.Equal(code, GUIUtility.systemCopyBuffer);
            // The gamepad's north button reveals the code, shows the gamepad hint and hides the
            // copy button.
            InputSystem.PressAndRelease("<Gamepad>/buttonNorth");
            EngineLoop.RunFrame();
            Assert.Equal(code, shown.text);
            Assert.True(hud.transform.Find("PauseMenu/Main/RoomCode/GamepadHint").gameObject.activeSelf);
            Assert.False(hud.transform.Find("PauseMenu/Main/RoomCode/Copy").gameObject.activeSelf);
        }

        [Fact]
        public void Intro_postcard_opens_first_and_queued_popups_follow_one_at_a_time()
        {
            GameScene.StartSinglePlayer();
            var intro = Object.FindAnyObjectByType<IntroPopup>(FindObjectsInactive.Include);
            Assert.True(EngineLoop.RunUntil(() => intro.IsOpen, 600));
            Assert.Equal($"Welcome, {LocalPlayerSettings.PlayerName}!", intro.transform.Find("Postcard/Name").GetComponent<TMP_Text>().text);
            // Character controls stay off while the intro is open.
            Assert.False(GameManager.Input.IsCharacterControlsEnabled);
            string answer = null;
            // Queued while the intro is open: title, message, yes and no labels and their
            // callbacks, then 0.1 and a close callback that appends ", closed" to the answer.
            PopupManager.OpenPopup(PopupType.Confirmation, new ConfirmationPopupOpenData("Leave?", "Leave the game?", "Leave", "Stay",
                () => answer = "leave", () => answer = "stay"), 0.1f, () => answer += ", closed");
            var confirmation = Object.FindAnyObjectByType<ConfirmationPopup>(FindObjectsInactive.Include);
            // Thirty frames later the confirmation still waits behind the intro.
            EngineLoop.RunFrames(30);
            Assert.False(confirmation.IsOpen);

            // Clicking the postcard flips it to its back; OK there closes the intro and turns
            // character controls back on.
            intro.transform.Find("Postcard").GetComponent<ClickableElement>().Click();
            Assert.True(intro.transform.Find("BackOfPostcard").GetComponent<BaseUIPanel>().IsOpen);
            intro.transform.Find("BackOfPostcard/OkButton").GetComponent<ClickableElement>().Click();
            Assert.True(GameManager.Input.IsCharacterControlsEnabled);
            // Once the intro is gone, the queued confirmation opens within 30 frames.
            Assert.True(EngineLoop.RunUntil(() => confirmation.IsOpen, 30));
            Assert.Equal("Stay", confirmation.transform.Find("NoButton/Label").GetComponent<TMP_Text>().text);
            confirmation.transform.Find("NoButton").GetComponent<ClickableElement>().Click();
            // The No callback sets "stay" and the close callback then appends ", closed", so the
            // choice callback runs before the close callback.
            Assert.Equal("stay, closed", answer);
        }

        [Fact]
        public void The_intro_postcard_shows_its_front_again_in_the_next_game_after_it_was_flipped()
        {
            GameScene.StartSinglePlayer();
            var intro = Object.FindAnyObjectByType<IntroPopup>(FindObjectsInactive.Include);
            Assert.True(EngineLoop.RunUntil(() => intro.IsOpen, 600));
            intro.transform.Find("Postcard").GetComponent<ClickableElement>().Click();
            intro.transform.Find("BackOfPostcard/OkButton").GetComponent<ClickableElement>().Click();

            // Leaves to the menu and starts a new single-player game to check that the postcard's
            // flipped state was not carried over.
            GameScene.Click("LeaveGame");
            GameScene.RunUntil(() => GameObject.Find("MainMenu") != null, "the menu");
            GameScene.PlaySinglePlayer();
            intro = Object.FindAnyObjectByType<IntroPopup>(FindObjectsInactive.Include);
            Assert.True(EngineLoop.RunUntil(() => intro.IsOpen, 600));

            // The new game's intro shows the front again, with the back panel closed.
            Assert.True(intro.transform.Find("Postcard").GetComponent<AppearableElement>().IsVisible);
            Assert.False(intro.transform.Find("BackOfPostcard").GetComponent<BaseUIPanel>().IsOpen);
            GameScene.AssertNoErrors();
        }

        [Fact]
        public void How_to_play_and_offerings_popups_open_from_their_button_event_and_trigger()
        {
            GameScene.StartSinglePlayer();
            GameScene.SkipIntro();
            GameScene.LayOut("Popups");
            EngineLoop.RunFrame();
            var howToPlay = Object.FindAnyObjectByType<HowToPlayPopup>(FindObjectsInactive.Include);
            // Publishing this networked event must open the how-to-play popup and turn off
            // character controls.
            GameManager.NetworkedEvents.PublishEvent(Resources.Load<NetworkedEventConfig>("ChooseYourRitualEvent"));
            Assert.True(EngineLoop.RunUntil(() => howToPlay.IsOpen, 60));
            Assert.False(GameManager.Input.IsCharacterControlsEnabled);
            howToPlay.transform.Find("OkButton").GetComponent<ClickableElement>().Click();
            // The pause menu's HowToPlay button opens the same popup within two frames.
            Click(Hud(), "PauseMenu/Main/HowToPlay");
            EngineLoop.RunFrames(2);
            Assert.True(howToPlay.IsOpen);
            howToPlay.transform.Find("OkButton").GetComponent<ClickableElement>().Click();

            // Moving the player to x = 10 must open exactly one of the grill popups, which shows
            // the offerings message.
            GameManager.LocalPlayer.transform.position = new Vector3(10, 0, 0);
            var offerings = Object.FindObjectsByType<GrillPopUp>(FindObjectsInactive.Include);
            Assert.True(EngineLoop.RunUntil(() => offerings.Any(popup => popup.IsOpen), 60));
            Assert.Equal("Gather the offerings", offerings.Single(popup => popup.IsOpen).transform.Find("Message").GetComponent<TMP_Text>().text);
        }

        [Theory]
        [InlineData(PopupType.GodMessage, typeof(GodMessagePopup))]
        [InlineData(PopupType.RewardGranted, typeof(RewardGrantedPopup))]
        [InlineData(PopupType.FullScreenBlackBackgroundMessage, typeof(GrillPopUp))]
        [InlineData(PopupType.GodEvent, typeof(GodEventPopUp))]
        public void Popup_message_opens_its_popup_once_and_the_popup_closes_by_itself(PopupType type, Type popupType)
        {
            GameScene.StartSinglePlayer();
            GameScene.SkipIntro();
            var message = ScriptableObject.CreateInstance<PopupMessage>();
            (message.PopupType, message.Title, message.Message, message.DisplayOnlyOnce) = (type, "Feed me", "Bring bread", true);
            // Shown twice, once with a god and once without; after the first popup closes, the
            // final null check proves the second call opened nothing.
            message.Show(Gods.GoldenFreye);
            message.Show();

            BasePopup popup = null;
            Assert.True(EngineLoop.RunUntil(() => (popup = OpenPopup()) != null, 60));
            Assert.IsType(popupType, popup);
            Assert.Contains(popup.GetComponentsInChildren<TMP_Text>(), text => text.text == "Feed me");
            // The popup must close by itself within 600 frames.
            Assert.True(EngineLoop.RunUntil(() => !popup.IsOpen, 600));
            // Thirty extra frames give any duplicate time to open before the final check.
            EngineLoop.RunFrames(30);
            Assert.Null(OpenPopup());
        }

        /// <summary>
        /// Searches PopupManager's children, inactive ones included, and returns the first open
        /// popup or null.
        /// </summary>
        private static BasePopup OpenPopup() => PopupManager.Instance.GetComponentsInChildren<BasePopup>(true).FirstOrDefault(popup => popup.IsOpen);

        [Fact]
        public void Reading_the_guide_book_opens_it_and_the_arrow_keys_turn_its_pages()
        {
            GameScene.StartSinglePlayer();
            GameScene.SkipIntro();
            Transform eyes = GameManager.LocalPlayer.transform.Find("CameraHandle");
            // Spawned one unit in front of the camera handle so the player is looking at it.
            GameManager.Runner.Spawn(Resources.Load<GameObject>("GuideBookItem"), eyes.position + eyes.forward);
            EngineLoop.RunFrames(5);
            // F picks the book up; left mouse then reads it.
            InputSystem.Press("<Keyboard>/f");
            Assert.True(EngineLoop.RunUntil(() => GameManager.LocalPlayer.Inventory.IsHoldingItem, 30));
            InputSystem.Release("<Keyboard>/f");
            EngineLoop.RunFrames(5);
            InputSystem.Press("<Mouse>/leftButton");
            GameObject hud = Hud();
            var book = Find<GuideBookPanel>(hud, "GuideBook");
            Assert.True(EngineLoop.RunUntil(() => book.IsOpen, 30));
            EngineLoop.RunFrames(5);
            // The book opens on page 1, fully visible, with page 2 hidden.
            Assert.Equal((1f, 0f), (Find<CanvasGroup>(hud, "GuideBook/Pages/Page1").alpha, Find<CanvasGroup>(hud, "GuideBook/Pages/Page2").alpha));
            Assert.False(GameManager.Input.IsCharacterControlsEnabled);

            // The right arrow turns to page index 1 and fades page 2 in while page 1 fades out.
            InputSystem.PressAndRelease("<Keyboard>/rightArrow");
            Assert.True(EngineLoop.RunUntil(() => book.CurrentPageIndex == 1 && Find<CanvasGroup>(hud, "GuideBook/Pages/Page2").alpha == 1f, 60));
            Assert.Equal(0f, Find<CanvasGroup>(hud, "GuideBook/Pages/Page1").alpha);
            EngineLoop.RunFrames(30);
            // After 30 more frames the background sprite is the open book.
            Assert.Equal("BookOpen", Find<Image>(hud, "GuideBook/Background").sprite.name);
            Click(hud, "GuideBook/Close");
            // Closing the book turns character controls back on.
            Assert.False(book.IsOpen);
            Assert.True(GameManager.Input.IsCharacterControlsEnabled);
        }

        [Fact]
        public void Game_states_print_their_messages_and_the_god_hud_shows_the_chosen_ritual()
        {
            GameScene.StartSinglePlayer();
            GameScene.SkipIntro();
            GameObject hud = Hud();
            GameStateManager states = GameManager.Instance.GameStateManager;
            // Waits for ritual selection and for the small message "Choose your ritual".
            Assert.True(EngineLoop.RunUntil(() => states.CurrentGameState.Value == GameStateManager.GameState.RitualSelection
                && Find<TMP_Text>(hud, "Messages/Small").text == "Choose your ritual", 600));

            GameManager.Ritual.ActivateRitualForGod(Gods.GoldenFreye);
            // The ritual is set after a few ticks, so the wait allows up to 120 frames before the
            // state is moved on.
            Assert.True(EngineLoop.RunUntil(() => GameManager.Ritual.ActiveRuntimeRitual.Value?.Ritual != null, 120));
            states.UpdateGameState(GameStateManager.GameState.RitualInProgress);
            // Entering RitualInProgress fades in the big message and its subtitle.
            Assert.True(EngineLoop.RunUntil(() => Find<CanvasGroup>(hud, "Messages").alpha == 1f, 120));
            Assert.Equal(("The ritual begins", "Bring the offerings"), (Find<TMP_Text>(hud, "Messages/Big").text, Find<TMP_Text>(hud, "Messages/BigSub").text));
            // The god info panel fades in later, so the wait allows up to 240 frames; it must show
            // the active ritual's name, its icon and at least one requirement.
            Assert.True(EngineLoop.RunUntil(() => Find<CanvasGroup>(hud, "GodInfo").alpha == 1f, 240));
            Assert.Equal(GameManager.Ritual.ActiveRuntimeRitual.Value.Ritual.RitualName, Find<TMP_Text>(hud, "GodInfo/RitualName").text);
            Assert.True(hud.transform.Find("GodInfo/Icon").gameObject.activeSelf);
            Assert.NotEmpty(hud.transform.Find("GodInfo").GetComponentsInChildren<RitualRequirement>());
        }

        [Fact]
        public void Player_list_and_name_tags_show_who_is_in_the_room_and_a_remote_voice_is_turned_down()
        {
            GameScene.Boot();
            BralezoLifeCycleManager.HostGame(() => throw new InvalidOperationException("Hosting failed."));
            GameScene.RunUntil(() => GameManager.LocalPlayer != null, "the host started");
            // A second runner from the NetworkRunner resource joins as a client using the host's
            // session name, so one process holds both players.
            var client = Object.Instantiate(Resources.Load<GameObject>("NetworkRunner")).GetComponent<NetworkRunner>();
            client.StartGame(new StartGameArgs { GameMode = GameMode.Client, SessionName = GameManager.Runner.SessionInfo.Name });
            GameScene.RunUntil(() => GameManager.Players.PlayerCount == 2, "the client joined");
            PlayerActor remote = GameManager.Players.Players.Single(player => player != GameManager.LocalPlayer);

            InputSystem.PressAndRelease("<Keyboard>/escape");
            EngineLoop.RunFrame();
            PlayerListElement[] rows = Hud().GetComponentsInChildren<PlayerListElement>();
            // The rows must list the players' names in the same order as GameManager.Players.
            Assert.Equal(GameManager.Players.Players.Select(player => player.PlayerName.Value), rows.Select(row => row.transform.Find("Name").GetComponent<TMP_Text>().text));
            // Sorting the flags gives [false, true], so exactly one row is the local player.
            Assert.Equal(new[] { false, true }, rows.Select(row => row.IsLocalPlayer).OrderBy(local => local));
            PlayerListElement remoteRow = rows.Single(row => !row.IsLocalPlayer);
            // A remote player's volume slider starts at 0.75.
            Assert.Equal(0.75f, remoteRow.VolumeSlider.value);

            // Setting 0.3 must store a multiplier keyed by the remote player's input authority and
            // set the Voice_Volume parameter on that player's voice event.
            remoteRow.VolumeSlider.value = 0.3f;
            Assert.Equal(0.3f, GlobalGameSettings.GetVolumeMultiplier(remote.Object.InputAuthority));
            remote.GetComponentInChildren<FmodVoiceSpeaker>().EventInstance.getParameterByName("Voice_Volume", out float volume);
            Assert.Equal(0.3f, volume);

            GameObject remoteName = remote.transform.Find("AboveHead/Name").gameObject;
            Assert.Equal((true, remote.PlayerName.Value), (remoteName.activeSelf, remoteName.GetComponent<TMP_Text>().text));
            // Only remote players show a name tag; turning ShowPlayerNames off hides it at once.
            Assert.False(GameManager.LocalPlayer.transform.Find("AboveHead/Name").gameObject.activeSelf);
            LocalGameSettings.RuntimeSettings.ShowPlayerNames.Set(false);
            Assert.False(remoteName.activeSelf);
        }

        [Fact]
        public void Looking_at_an_item_names_it_highlights_it_and_hints_its_actions()
        {
            GameScene.StartSinglePlayer();
            GameScene.SkipIntro();
            GameObject hud = Hud();
            Transform eyes = GameManager.LocalPlayer.transform.Find("CameraHandle");
            NetworkObject book = GameManager.Runner.Spawn(Resources.Load<GameObject>("GuideBookItem"), eyes.position + eyes.forward);
            // Looking at the book must name it and offer "Pick up" within 30 frames.
            Assert.True(EngineLoop.RunUntil(() => Find<TMP_Text>(hud, "Interaction/Name").text == "Guide book"
                && Find<TMP_Text>(hud, "Interaction/Action/Name").text == "Pick up", 30));
            Assert.Equal("F", Find<TMP_Text>(hud, "Interaction/Action/Shortcut").text);
            // The interaction panel and the standard crosshair are fully visible, and the
            // highlight targets the book.
            Assert.Equal((1f, 1f), (Find<CanvasGroup>(hud, "Interaction").alpha, Find<CanvasGroup>(hud, "Crosshair/Standard").alpha));
            var highlight = Find<HighlightEffect>(hud, "Highlight");
            Assert.True(highlight.highlighted);
            Assert.Same(book.transform, highlight.target);
            // The action hints include the Jump binding.
            Assert.Contains("Jump: Space bar", Hints(hud, "ActionHints"));

            InputSystem.Press("<Keyboard>/f");
            Assert.True(EngineLoop.RunUntil(() => GameManager.LocalPlayer.Inventory.IsHoldingItem, 30));
            InputSystem.Release("<Keyboard>/f");
            EngineLoop.RunFrames(5);
            // Once the book is held, the item hints show only its read action and the highlight is
            // off.
            Assert.Equal(new[] { "Read: LMB" }, Hints(hud, "ItemHints"));
            Assert.False(highlight.highlighted);

            // Holding the more-info key shows the HUD's extra info until it is let go; its hint names the key, lit while held.
            var moreInfo = Find<AppearableElement>(hud, "MoreInfo/Details");
            var keyHint = Find<UiStateHandler>(hud, "MoreInfo/KeyHint");
            Assert.False(moreInfo.IsVisible);
            Assert.Equal("Tab", Find<TMP_Text>(hud, "MoreInfo/KeyHint/Shortcut").text);
            InputSystem.Press("<Keyboard>/tab");
            EngineLoop.RunFrames(2);
            (bool, string) shown = (moreInfo.IsVisible, keyHint.CurrentState.name);
            InputSystem.Release("<Keyboard>/tab");
            EngineLoop.RunFrames(2);
            Assert.Equal(((true, "Active"), false, "Impossible"), (shown, moreInfo.IsVisible, keyHint.CurrentState.name));
            GameScene.AssertNoErrors();
        }

        [Fact]
        public void Crosshair_and_overlay_show_the_local_player_when_an_npc_watches_and_what_it_holds()
        {
            GameScene.StartSinglePlayer();
            GameScene.SkipIntro();
            GameObject hud = Hud();
            PlayerActor player = GameManager.LocalPlayer;
            var book = GameManager.Runner.Spawn(Resources.Load<GameObject>("GuideBookItem"), Vector3.forward).GetComponent<Item>();
            EngineLoop.RunFrames(2);
            // Picked up through the inventory call, not by key, so the suspicion panel's icon
            // shows the held item.
            player.Inventory.RequestPickupItem(book);
            var npc = GameManager.Runner.Spawn(Resources.Load<GameObject>("Restaurant/Customer"), new Vector3(0f, 0f, 5f)).GetComponent<NpcActor>();
            EngineLoop.RunFrames(5);
            Assert.Equal("GuideBookIcon", Find<Image>(hud, "Suspicion/ItemIcon").sprite.name);

            // Adding the NPC as an observer swaps in the suspicious crosshair and outlines the
            // player.
            GameManager.SuspiciousObjects.AddObserver(player.SuspiciousActor, npc);
            EngineLoop.RunFrame();
            Assert.Equal((0f, 1f), (Find<CanvasGroup>(hud, "Crosshair/Standard").alpha, Find<CanvasGroup>(hud, "Crosshair/Suspicious").alpha));
            Assert.Equal("CrosshairSuspicious", Find<Image>(hud, "Crosshair/Suspicious").sprite.name);
            var outline = player.transform.Find("Highlight").GetComponent<HighlightEffect>();
            Assert.True(outline.highlighted);
            // Removing the observer turns the outline off and switches the sprite to the watched
            // one while the standard crosshair is still hidden.
            GameManager.SuspiciousObjects.RemoveObserver(player.SuspiciousActor, npc);
            EngineLoop.RunFrames(5);
            Assert.False(outline.highlighted);
            Assert.Equal(("CrosshairWatched", 0f), (Find<Image>(hud, "Crosshair/Suspicious").sprite.name, Find<CanvasGroup>(hud, "Crosshair/Standard").alpha));
            // Forty more frames bring the standard crosshair back and fade the suspicious one out.
            EngineLoop.RunFrames(40);
            Assert.Equal((1f, 0f), (Find<CanvasGroup>(hud, "Crosshair/Standard").alpha, Find<CanvasGroup>(hud, "Crosshair/Suspicious").alpha));
        }

        /// <summary>
        /// Reads every hint row under the named list as "Name: Shortcut".
        /// </summary>
        private static IEnumerable<string> Hints(GameObject hud, string list) => hud.transform.Find(list).GetComponentsInChildren<PlayerActionContextInfoControl>()
            .Select(row => row.transform.Find("Name").GetComponent<TMP_Text>().text + ": " + row.transform.Find("Shortcut").GetComponent<TMP_Text>().text);

        /// <summary>
        /// The HUD is the root object of the pause menu; FindAnyObjectByType skips inactive
        /// objects, so the pause menu must be active.
        /// </summary>
        private static GameObject Hud() => Object.FindAnyObjectByType<PauseMenuPanel>().transform.root.gameObject;

        private static float Volume(string bus)
        {
            // FMOD returns the volume through an out parameter, which is passed back.
            FMODUnity.RuntimeManager.GetBus(bus).getVolume(out float volume);
            return volume;
        }

        /// <summary>
        /// Builds a display mode whose refresh rate is rate / 1, for the fake list of screen modes.
        /// </summary>
        private static Resolution Mode(int width, int height, uint rate) =>
            new Resolution { width = width, height = height, refreshRateRatio = new RefreshRate { numerator = rate, denominator = 1 } };
    }
}
