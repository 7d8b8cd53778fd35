/*
 * Joins a game from a panel that takes a player name, a session code and a region. On Play, the
 * name is saved, the upper-cased code and the selected region go to the lifecycle manager, and the
 * panel's interactables stay disabled until its callback runs.
 */
using System;
using Bralezo.Scripts.Gameplay.LocalPlayer;
using GodspearP.UIElements;
using TMPro;
using UnityEngine;

namespace Bralezo.Scripts.Menus.JoinHostScreen
{
    public class JoinGamePanel : BaseUIPanel
    {
        [SerializeField] private ClickableElement _playButton;
        [SerializeField] private GameObject _userNameContainer;
        [SerializeField] private TMP_InputField _userNameInputField;
        [SerializeField] private TMP_InputField _sessionCodeInputField;
        [SerializeField] private FusionRegionList _regionList;

        protected override void Awake()
        {
            base.Awake();
            _playButton.Clicked += PlayButton_Clicked;
        }

        private void Start()
        {
            // The name field is shown only if the build allows custom names. Play still saves
            // whatever text the field holds, which on open is the stored name.
            _userNameContainer.SetActive(BuildSettings.Current.AllowCustomPlayerNames);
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
            // The session code is upper-cased before it is sent. The region is the first word of
            // the selected dropdown option.
            BralezoLifeCycleManager.JoinGame(_sessionCodeInputField.text.ToUpper(), _regionList.GetSelectedRegion(),
                () => { EnableInteractables(true); });
            EnableInteractables(false);
        }
    }
}
