/*
 * Shows another player's name above their head, but only when the local setting allows it and that
 * player is alive and not the local one. OnEnable subscribes, once the actor has spawned, to the
 * player's name, life state, local player assignment and the setting. OnDisable hides the label
 * and removes those subscriptions. Every event runs the same visibility check.
 */
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.GameSettings;
using TMPro;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters.UI
{
    public class PlayerAboveHead : ActorComponent<PlayerActor>
    {
        [SerializeField] TMP_Text _playerName;
        
        protected override void OnAwake()
        {
            EnableIfActorSpawned();
        }

        void OnEnable()
        {
            // Starts hidden until the first visibility check runs.
            _playerName.gameObject.SetActive(false);
            Actor.OnSpawned.Subscribe(_ =>
            {
                GameManager.Players.LocalPlayerAssigned += OnLocalPlayerAssigned;
                Actor.PlayerName.Subscribe(UpdatePlayerName, true);
                Actor.LifeStatus.LifeStateChangedLocal += OnLifeStateChanged;
                ShowPlayerNames(GameManager.Settings.LocalSettings.ShowPlayerNames);
            }, true);
            
            // The setting subscription is made straight away, outside the spawn callback.
            LocalGameSettings.RuntimeSettings.ShowPlayerNames.Subscribe(ShowPlayerNames, true);
        }

        void OnDisable()
        {
            _playerName.gameObject.SetActive(false);
            LocalGameSettings.RuntimeSettings.ShowPlayerNames.Unsubscribe(ShowPlayerNames);
            Actor.LifeStatus.LifeStateChangedLocal -= OnLifeStateChanged;
            Actor.PlayerName.Unsubscribe(UpdatePlayerName);
            GameManager.Players.LocalPlayerAssigned -= OnLocalPlayerAssigned;
        }

        private void OnLocalPlayerAssigned(PlayerActor a)
        {
            ShowPlayerNames(GameManager.Settings.LocalSettings.ShowPlayerNames);
        }

        private void OnLifeStateChanged(Health.LifeStateChangedData obj)
        {
            ShowPlayerNames(GameManager.Settings.LocalSettings.ShowPlayerNames);
        }

        /// <summary>
        /// The show value comes either from the settings event or from the stored setting. The
        /// local player and dead players stay hidden even when it is true.
        /// </summary>
        private void ShowPlayerNames(bool show)
        {
            _playerName.gameObject.SetActive(
                show && 
                Actor != GameManager.LocalPlayer && 
                Actor.LifeStatus.LifeState == Health.LifeState.Alive);
        }

        void UpdatePlayerName(string playerName)
        {
            _playerName.text = playerName;
        }
    }
}
