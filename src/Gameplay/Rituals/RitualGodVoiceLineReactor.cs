/*
 * Gives one god's statue its spoken reactions. The static RequestVoiceLine lets any code name a
 * god and a reaction; it stops the current line and broadcasts to every enabled reactor, and only
 * the reactor whose god matches picks a list. Players entering or leaving the statue during ritual
 * selection trigger vote or unvote lines. Each play picks a random usable clip from the list and
 * claims the coordinator's interaction slot before setting and playing it at the voice position.
 */
using System;
using System.Collections.Generic;
using Bralezo.Scripts.Audio;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.Utils;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Rituals
{
    [RequireComponent(typeof(GodVoiceLinePlayer))]
    public class RitualGodVoiceLineReactor : MonoBehaviour
    {
        public static event Action<Gods, RitualGodVoiceLineReaction> VoiceLineRequested;

        /// <summary>
        /// Gods.None is ignored without stopping anything.
        /// </summary>
        public static void RequestVoiceLine(Gods god, RitualGodVoiceLineReaction reaction)
        {
            if (god == Gods.None)
            {
                return;
            }

            RitualGodVoiceLineCoordinator.NotifyInteraction();
            VoiceLineRequested?.Invoke(god, reaction);
        }

        [SerializeField] private Gods _god;
        [SerializeField] private RitualGodStatue _statue;
        [SerializeField] private GodVoiceLinePlayer _voiceLinePlayer;
        [SerializeField] private Transform _voiceLinePosition;
        [SerializeField, Min(0.1f)] private float _voiceLineReservationSeconds = 10f;

        [Header("Ritual Selection")]
        [SerializeField] private List<VoiceLineGodConfig> _voteVoiceLines = new();
        [SerializeField] private List<VoiceLineGodConfig> _unvoteVoiceLines = new();
        [SerializeField] private List<VoiceLineGodConfig> _ritualSelectedVoiceLines = new();

        [Header("Serving")]
        [SerializeField] private List<VoiceLineGodConfig> _ingredientAddedVoiceLines = new();
        [SerializeField] private List<VoiceLineGodConfig> _ingredientRemovedVoiceLines = new();

        /// <summary>
        /// Fills only unassigned fields: the statue from the parents, the player from this object,
        /// and the position from this object's own transform.
        /// </summary>
        private void Awake()
        {
            if (_statue is null)
            {
                _statue = GetComponentInParent<RitualGodStatue>();
            }

            if (_voiceLinePlayer is null)
            {
                _voiceLinePlayer = GetComponent<GodVoiceLinePlayer>();
            }

            if (_voiceLinePosition is null)
            {
                _voiceLinePosition = transform;
            }
        }

        private void OnEnable()
        {
            // The static event is subscribed before the statue check, so requested reactions still
            // play without a statue.
            VoiceLineRequested += OnVoiceLineRequested;

            // Unlike `is null` in Awake, `==` also catches a destroyed statue and looks it up
            // again.
            if (_statue == null)
            {
                _statue = GetComponentInParent<RitualGodStatue>();
            }

            if (_statue == null)
            {
                Debug.LogError("A ritual god voice-line reactor needs a ritual god statue.", this);
                return;
            }

            _statue.OnItemEnter += OnPlayerEnteredStatue;
            _statue.OnItemExit += OnPlayerExitedStatue;
        }

        private void OnDisable()
        {
            // Removing the handler from the static event stops it from holding and calling a
            // disabled or destroyed component.
            VoiceLineRequested -= OnVoiceLineRequested;

            if (_statue == null)
            {
                return;
            }

            _statue.OnItemEnter -= OnPlayerEnteredStatue;
            _statue.OnItemExit -= OnPlayerExitedStatue;
        }

        private void OnPlayerEnteredStatue(PlayerActor player)
        {
            if (IsInRitualSelection())
            {
                RitualGodVoiceLineCoordinator.NotifyInteraction();
                PlayRandomVoiceLine(_voteVoiceLines);
            }
        }

        private void OnPlayerExitedStatue(PlayerActor player)
        {
            if (IsInRitualSelection())
            {
                RitualGodVoiceLineCoordinator.NotifyInteraction();
                PlayRandomVoiceLine(_unvoteVoiceLines);
            }
        }

        private void OnVoiceLineRequested(Gods god, RitualGodVoiceLineReaction reaction)
        {
            if (god != _god)
            {
                return;
            }

            // Unknown reactions map to null, which PlayRandomVoiceLine treats as nothing to play.
            PlayRandomVoiceLine(reaction switch
            {
                RitualGodVoiceLineReaction.RitualSelected => _ritualSelectedVoiceLines,
                RitualGodVoiceLineReaction.IngredientAdded => _ingredientAddedVoiceLines,
                RitualGodVoiceLineReaction.IngredientRemoved => _ingredientRemovedVoiceLines,
                _ => null
            });
        }

        private bool IsInRitualSelection()
        {
            // The cast compares the manager's current state with the RitualSelection value.
            return GameManager.Instance != null
                && (GameStateManager.GameState)GameManager.Instance.GameStateManager.CurrentGameState == GameStateManager.GameState.RitualSelection;
        }

        private void PlayRandomVoiceLine(List<VoiceLineGodConfig> voiceLines)
        {
            if (_voiceLinePlayer == null || voiceLines == null || voiceLines.Count == 0)
            {
                return;
            }

            // Starts at a random index and wraps around, so each entry is tried at most once; with
            // 4 entries and a start of 2 the order is 2, 3, 0, 1. Entries with no path for this
            // god are skipped, and the first usable one plays.
            var startIndex = UnityEngine.Random.Range(0, voiceLines.Count);
            for (var i = 0; i < voiceLines.Count; i++)
            {
                var voiceLine = voiceLines[(startIndex + i) % voiceLines.Count];
                if (voiceLine == null
                    || string.IsNullOrWhiteSpace(voiceLine.GetVoiceLinePath(_god)))
                {
                    continue;
                }

                // The coordinator refuses only a null speaker; when it does, nothing plays and no
                // other entry is tried.
                if (!RitualGodVoiceLineCoordinator.TryPlayInteraction(_voiceLinePlayer, _voiceLineReservationSeconds))
                {
                    return;
                }

                _voiceLinePlayer.SetVoiceLine(voiceLine);
                _voiceLinePlayer.PlayAtPosition(_god, _voiceLinePosition.position);
                return;
            }
        }
    }
}
