/*
 * Watches the players inside a PlayerTriggerArea and raises events when a player's emote starts or
 * stops matching a target emote id. Update compares each present player's current emote with the
 * id set by SetEmoteId and records the result per player. It fires events only when that result
 * changes. Players who leave the area, including when it empties, get an incorrect event if they
 * were last correct.
 */
using System;
using System.Collections.Generic;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.CharacterController.Abilities.Emote;
using Bralezo.Scripts.Gameplay.Characters;
using Bralezo.Scripts.Gameplay.Rituals;
using UnityEngine;
using UnityEngine.Serialization;

namespace Bralezo.Scripts
{
    [RequireComponent(typeof(PlayerTriggerArea))]
    public class PlayerEmoteEvaluator : MonoBehaviour
    {
        private int _correctEmoteId;
        /// <summary>
        /// Last result per player still in the area, used to detect changes between frames.
        /// </summary>
        private readonly Dictionary<PlayerActor, bool> _evaluationByPlayer = new();
        /// <summary>
        /// Working collections reused on every call, so pruning allocates nothing new each frame.
        /// </summary>
        private readonly HashSet<PlayerActor> _playersInAreaBuffer = new();
        private readonly List<PlayerActor> _playersToRemoveBuffer = new();

        /// <summary>
        /// Both events pass the player and a flag: true on the correct event and false on the
        /// incorrect one.
        /// </summary>
        public event Action<PlayerActor, bool> OnCorrectEmoteEvent;
        public event Action<PlayerActor, bool> OnIncorrectEmoteEvent;
        public PlayerTriggerArea PlayerTriggerArea { get; private set; }

        private void Awake()
        {
            if (PlayerTriggerArea == null)
            {
                PlayerTriggerArea = GetComponent<PlayerTriggerArea>();
            }
        }

        private void Start()
        {
            PlayerTriggerArea.OnItemsChanged += OnPlayerTriggerAreaItemsChanged;
        }

        private void OnDestroy()
        {
            PlayerTriggerArea.OnItemsChanged -= OnPlayerTriggerAreaItemsChanged;
        }

        private void Update()
        {
            if (!PlayerTriggerArea.HasItems)
            {
                ClearEvaluationsAndNotify();
                return;
            }

            RemovePlayersNoLongerInArea();

            foreach (var player in PlayerTriggerArea.ItemsInArea)
            {
                if (player == null) continue;

                bool correct = IsPlayerEmoteCorrect(player);
                bool hadPrevious = _evaluationByPlayer.TryGetValue(player, out bool wasCorrect);

                // A player seen for the first time fires only if already correct. A newcomer who
                // is not emoting gets no incorrect event.
                if (!hadPrevious || wasCorrect != correct)
                {
                    if (correct)
                    {
                        OnCorrectEmoteEvent?.Invoke(player, true);
                    }
                    else if (hadPrevious)
                    {
                        OnIncorrectEmoteEvent?.Invoke(player, false);
                    }
                }

                _evaluationByPlayer[player] = correct;
            }
        }

        private bool IsPlayerEmoteCorrect(PlayerActor player)
        {
            // Looks through the player's children on every call. A player without an emote ability
            // never counts as correct.
            var playerEmoteAbility = player.GetComponentInChildren<ActorEmoteAbility>();
            return playerEmoteAbility != null && playerEmoteAbility.CurrentEmoteId == _correctEmoteId;
        }

        private void OnPlayerTriggerAreaItemsChanged(bool itemsDestroyed)
        {
            RemovePlayersNoLongerInArea();
        }

        /// <summary>
        /// Removals are collected first because the dictionary cannot change while it is being
        /// enumerated. Keys destroyed by Unity are removed without an event.
        /// </summary>
        private void RemovePlayersNoLongerInArea()
        {
            _playersInAreaBuffer.Clear();

            foreach (var player in PlayerTriggerArea.ItemsInArea)
            {
                if (player != null)
                {
                    _playersInAreaBuffer.Add(player);
                }
            }

            _playersToRemoveBuffer.Clear();

            foreach (var evaluation in _evaluationByPlayer)
            {
                if (evaluation.Key == null || !_playersInAreaBuffer.Contains(evaluation.Key))
                {
                    _playersToRemoveBuffer.Add(evaluation.Key);
                }
            }

            foreach (var removedPlayer in _playersToRemoveBuffer)
            {
                if (removedPlayer != null && _evaluationByPlayer.TryGetValue(removedPlayer, out bool wasCorrect) && wasCorrect)
                {
                    OnIncorrectEmoteEvent?.Invoke(removedPlayer, false);
                }

                _evaluationByPlayer.Remove(removedPlayer);
            }
        }

        private void ClearEvaluationsAndNotify()
        {
            foreach (var evaluation in _evaluationByPlayer)
            {
                if (evaluation.Key != null && evaluation.Value)
                {
                    OnIncorrectEmoteEvent?.Invoke(evaluation.Key, false);
                }
            }

            _evaluationByPlayer.Clear();
        }

        /// <summary>
        /// Clears past results without sending any events. On the next Update, players who already
        /// match fire a correct event again.
        /// </summary>
        public void SetEmoteId(int id)
        {
            _correctEmoteId = id;
            _evaluationByPlayer.Clear();
        }
    }
}
