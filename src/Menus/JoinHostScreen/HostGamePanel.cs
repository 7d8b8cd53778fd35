/*
 * Hosts a game from a panel. On open, the name field shows the saved player name. Play saves the
 * field's text as the name, disables the panel's interactables and asks the lifecycle manager to
 * host a game.
 */
using System;
using Bralezo.Scripts.Gameplay.LocalPlayer;
using GodspearP.UIElements;
using TMPro;
using UnityEngine;

namespace Bralezo.Scripts.Menus.JoinHostScreen
{
    public class HostGamePanel : BaseUIPanel
    {
        [SerializeField] private ClickableElement _playButton;
        [SerializeField] private TMP_InputField _userNameInputField;
        

        protected override void Awake()
        {
            base.Awake();
            _playButton.Clicked += PlayButton_Clicked;
        }

        private void OnDestroy()
        {
            _playButton.Clicked -= PlayButton_Clicked;
        }

        protected override void WasOpened(bool isSilent)
        {
            _userNameInputField.text = LocalPlayerSettings.PlayerName;
        }

        private void PlayButton_Clicked(object sender, EventArgs e)
        {
            LocalPlayerSettings.SetPlayerName(_userNameInputField.text);
            EnableInteractables(false);
            // Interactables come back only when HostGame invokes this callback; when that happens
            // is up to HostGame.
            BralezoLifeCycleManager.HostGame(() =>
                EnableInteractables(true));
        }
    }
}
