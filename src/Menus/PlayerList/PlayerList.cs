/*
 * Keeps a pooled set of player rows in step with the game's player roster and links their volume
 * sliders into a vertical navigation chain. Awake subscribes to the element's appear event, player
 * join and leave events and the single-player-mode setting, and each of these leads to
 * RefreshPlayerList; OnDestroy removes the subscriptions. A refresh reuses or creates a row per
 * player, leaves the local player out of the navigation chain, ends the chain at the exit
 * selectable and hides spare rows. SelectLastPlayer moves focus to the last visible non-local row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.Gameplay;
using GodspearP.UIElements;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Bralezo.Scripts.Menus.PlayerList
{
    [RequireComponent(typeof(AppearableElement))]
    public class PlayerList : MonoBehaviour
    {
        private readonly List<PlayerListElement> _activeListElements = new List<PlayerListElement>();
        [SerializeField] private PlayerListElement _playerListElementPrefab;
        [SerializeField] private Transform _listElementParent;
        [SerializeField] private PlayerListSelectable _playerSelectable;
        [SerializeField] private Selectable _exitSelectable;
        private AppearableElement _appearableElement;

        private void Awake()
        {
            _appearableElement = GetComponent<AppearableElement>();
            _appearableElement.Appeared += AppearableElement_Appeared;

            GameManager.Players.PlayerJoined += Players_PlayerCountChanged;
            GameManager.Players.PlayerLeft += Players_PlayerCountChanged;

            GameManager.Settings.SharedGameValues.SinglePlayerMode.Subscribe(OnSinglePlayerModeChanged, true);
        }

        private void OnDestroy()
        {
            _appearableElement.Appeared -= AppearableElement_Appeared;
            if(GameManager.Instance == null) return;
            GameManager.Players.PlayerJoined -= Players_PlayerCountChanged;
            GameManager.Players.PlayerLeft -= Players_PlayerCountChanged;
            
            GameManager.Settings.SharedGameValues.SinglePlayerMode.Unsubscribe(OnSinglePlayerModeChanged);
        }

        private void OnSinglePlayerModeChanged(bool singlePlayerMode)
        {
            // The list is hidden in single-player mode and is refreshed only when it becomes
            // visible again.
            gameObject.SetActive(!singlePlayerMode);
            if (!singlePlayerMode) RefreshPlayerList();
        }

        private void AppearableElement_Appeared(object sender, EventArgs e)
        {
            RefreshPlayerList();
        }

        private void Players_PlayerCountChanged(PlayerActor actor)
        {
            RefreshPlayerList();
        }

        private void RefreshPlayerList()
        {
            // In single-player mode, only the player selectable is disabled and the rows are left
            // as they are.
            if (GameManager.Settings.SharedGameValues.SinglePlayerMode.Value)
            {
                _playerSelectable.interactable = false;
                return;
            }
            
            var playerCount = GameManager.Players.Players.Count;

            // Tracks the tail of the navigation chain; starting at the exit selectable makes the
            // first linked row's up move lead to exit.
            var previous = _exitSelectable;
            // With only one player in the roster there is nobody else to adjust, so the selectable
            // is disabled.
            _playerSelectable.interactable = playerCount > 1;
            for (var i = 0; i < playerCount; i++)
            {
                // Rows are pooled, so a new one is instantiated only when the roster outgrows the
                // pool: with 3 pooled rows and 4 players, one row is created.
                if (i >= _activeListElements.Count)
                {
                    var newElement = Instantiate(_playerListElementPrefab, _listElementParent);
                    _activeListElements.Add(newElement);
                }

                var nextPlayer = GameManager.Players.Players[i];
                var isLocalPlayer = nextPlayer == GameManager.Players.LocalPlayer;
                _activeListElements[i].gameObject.SetActive(true);
                _activeListElements[i].SetPlayer(nextPlayer, isLocalPlayer);
                
                // The local player's row stays out of the chain. For players [A (local), B, C]
                // this gives B up to exit, B down to C, C up to B and C down to exit.
                if (!isLocalPlayer)
                {
                    // Passing false for the first linked row keeps the exit selectable's own down
                    // link unchanged.
                    SetNavigation(_activeListElements[i], previous, previous != _exitSelectable);
                    previous = _activeListElements[i].VolumeSlider;
                }
            }

            // Closes the chain by sending the last linked slider down to exit; this is skipped
            // when no non-local player exists.
            if (previous != _exitSelectable)
            {
                var navigation = previous.navigation;
                navigation.selectOnDown = _exitSelectable;
                previous.navigation = navigation;
            }

            // Surplus rows are cleared and deactivated rather than destroyed, so a later refresh
            // can reuse them.
            for (var i = playerCount; i < _activeListElements.Count; i++)
            {
                _activeListElements[i].ClearPlayer();
                _activeListElements[i].gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Points current's up move at previous and, when reverse is set, points previous's down
        /// move at current. Navigation is a struct, so each change is made on a copy and assigned
        /// back.
        /// </summary>
        private void SetNavigation(PlayerListElement current, Selectable previous, bool reverse)
        {
            if (previous != null)
            {
                var currentNav = current.VolumeSlider.navigation;
                currentNav.selectOnUp = previous;
                current.VolumeSlider.navigation = currentNav;
            }

            if (reverse)
            {
                var previousNav = previous.navigation;
                previousNav.selectOnDown = current.VolumeSlider;
                previous.navigation = previousNav;
            }
        }

        public void SelectLastPlayer()
        {
            // isActiveAndEnabled skips hidden pooled rows; if no row qualifies, the selection is
            // left unchanged.
            var lastElement = _activeListElements.LastOrDefault(l => l.isActiveAndEnabled && !l.IsLocalPlayer);
            if (lastElement != null)
                EventSystem.current.SetSelectedGameObject(lastElement.VolumeSlider.gameObject);
        }
    }
}
