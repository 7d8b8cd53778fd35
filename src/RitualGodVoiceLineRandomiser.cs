/*
 * Plays a random god's "choose me" voice line at a fixed interval while players are choosing a
 * ritual. Game state changes start a looping coroutine on entering RitualSelection and stop it on
 * any other state. Each tick picks a voice line, then picks a god that has both a player and a
 * clip path for that line. It then asks RitualGodVoiceLineCoordinator whether an idle line may
 * play before setting and playing it.
 */
using System.Collections;
using System.Collections.Generic;
using GodspearP.BasicUtilities;
using Bralezo.Scripts.Audio;
using Bralezo.Scripts.Gameplay;
using Bralezo.Scripts.Gameplay.Rituals;
using Bralezo.Scripts.Utils;
using UnityEngine;

namespace Bralezo.Scripts
{
    /// <summary>
    /// A higher execution order makes OnEnable run after scripts that use the default order.
    /// </summary>
    [DefaultExecutionOrder(1000)]
    public class RitualGodVoiceLineRandomiser : MonoBehaviour
    {
        [SerializeField] private List<VoiceLineGodConfig> _chooseMeVoicelines = new();
        [SerializeField] private EnumDictionary<Gods, GodVoiceLinePlayer> _godVoiceLinePlayers = new();
        /// <summary>
        /// Wait before each line, including the first.
        /// </summary>
        [SerializeField, Min(0.1f)] private float _secondsBetweenVoiceLines = 10;
        [SerializeField, Min(0.1f)] private float _secondsWithoutInteractionBeforeVoiceLine = 10;
        [SerializeField, Min(0.1f)] private float _voiceLineReservationSeconds = 10;

        private Coroutine _voiceLineCoroutine;
        
        private void OnEnable()
        {
            GameManager.Instance.GameStateManager.CurrentGameState.Subscribe(OnGameStateChanged, true);
        }


        private void OnDisable()
        {
            // Null-conditional access lets this run even when the game manager or its state
            // manager no longer exists.
            GameManager.Instance?.GameStateManager?.CurrentGameState.Unsubscribe(OnGameStateChanged);
            StopVoiceLines();
        }
        
        
        private void OnGameStateChanged(GameStateManager.GameState gameState)
        {
            if (gameState == GameStateManager.GameState.RitualSelection)
            {
                // Repeated RitualSelection notifications do not start a second loop.
                if (_voiceLineCoroutine == null)
                    _voiceLineCoroutine = StartCoroutine(PlayVoiceLines());
                return;
            }

            // Leaving ritual selection resets the coordinator's count of players choosing a ritual
            // to zero.
            RitualGodVoiceLineCoordinator.SetPlayersChoosingRitual(0);
            StopVoiceLines();
        }
        

        private void StopVoiceLines()
        {
            if (_voiceLineCoroutine != null)
                StopCoroutine(_voiceLineCoroutine);

            // Cleared so the next RitualSelection can start a new loop.
            _voiceLineCoroutine = null;
        }
        

        private IEnumerator PlayVoiceLines()
        {
            while (true)
            {
                yield return new WaitForSeconds(_secondsBetweenVoiceLines);
                SayVoiceline();
            }
        }


        public void SayVoiceline()
        {
            VoiceLineGodConfig voiceLine = GetRandomVoiceLine();

            if (voiceLine == null)
            {
                Debug.LogWarning("No choose-me voice lines have been assigned.", this);
                return;
            }

            // Gods are filtered per chosen line, so a god without a clip for this line is never
            // picked.
            List<Gods> availableGods = GetAvailableGods(voiceLine);
            if (availableGods.Count == 0)
            {
                Debug.LogWarning("No god has both a voice line and a voice-line player assigned.", this);
                return;
            }

            Gods god = availableGods[UnityEngine.Random.Range(0, availableGods.Count)];
            GodVoiceLinePlayer godVoiceLinePlayer = _godVoiceLinePlayers[god];

            // If the coordinator refuses, given the idle threshold and reservation length, this
            // tick plays nothing and the loop waits for the next one.
            if (!RitualGodVoiceLineCoordinator.TryPlayIdle(
                    godVoiceLinePlayer,
                    _secondsWithoutInteractionBeforeVoiceLine,
                    _voiceLineReservationSeconds))
            {
                return;
            }

            godVoiceLinePlayer.SetVoiceLine(voiceLine);
            godVoiceLinePlayer.Play(god);
        }


        private VoiceLineGodConfig GetRandomVoiceLine()
        {
            if (_chooseMeVoicelines == null || _chooseMeVoicelines.Count == 0)
                return null;

            // Starts at a random index and walks forward with wrap-around to the first non-null
            // entry; with 4 entries and start 2, indices 2, 3, 0 and 1 are tried.
            int firstIndex = UnityEngine.Random.Range(0, _chooseMeVoicelines.Count);
            for (int i = 0; i < _chooseMeVoicelines.Count; i++)
            {
                VoiceLineGodConfig voiceLine = _chooseMeVoicelines[(firstIndex + i) % _chooseMeVoicelines.Count];
                if (voiceLine != null)
                    return voiceLine;
            }

            return null;
        }


        private List<Gods> GetAvailableGods(VoiceLineGodConfig voiceLine)
        {
            List<Gods> availableGods = new();

            foreach (var godPlayer in _godVoiceLinePlayers)
            {
                Gods god = godPlayer.Key;
                GodVoiceLinePlayer voiceLinePlayer = godPlayer.Value;

                // Gods.None and unassigned players are skipped, as are gods whose path for this
                // line is blank.
                if (god == Gods.None || voiceLinePlayer == null)
                    continue;

                string voiceLinePath = voiceLine.GetVoiceLinePath(god);
                if (string.IsNullOrWhiteSpace(voiceLinePath))
                    continue;

                availableGods.Add(god);
            }

            return availableGods;
        }
    }
}
