/*
 * Shared static rules for which god speaker may talk. An interaction line always takes over: it
 * stops whatever is playing and reserves the slot for a set time. An idle line plays only when
 * nobody is choosing a ritual, no reservation is active and enough quiet time has passed since the
 * last interaction. Recording an interaction stops an idle line. All timing uses unscaled time, so
 * a changed time scale does not stretch the waits.
 */
using Bralezo.Scripts.Audio;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Rituals
{
    public static class RitualGodVoiceLineCoordinator
    {
        private enum VoiceLineKind
        {
            None,
            Idle,
            Interaction
        }

        private static GodVoiceLinePlayer _currentSpeaker;
        private static VoiceLineKind _currentVoiceLineKind;
        private static float _reservedUntil;
        /// <summary>
        /// Starts at negative infinity so the quiet-time test passes before any interaction has
        /// happened.
        /// </summary>
        private static float _lastInteractionTime = float.NegativeInfinity;
        private static int _playersChoosingRitual;

        public static void SetPlayersChoosingRitual(int playerCount)
        {
            // Any positive count blocks idle lines; negative input is clamped to zero.
            _playersChoosingRitual = Mathf.Max(0, playerCount);
        }

        /// <summary>
        /// Only an idle line is cut here; an interaction line keeps playing.
        /// </summary>
        public static void RecordInteraction()
        {
            _lastInteractionTime = Time.unscaledTime;
            if (_currentVoiceLineKind == VoiceLineKind.Idle)
            {
                StopCurrentVoiceLine();
            }
        }

        /// <summary>
        /// Unlike RecordInteraction, this stops whatever is playing, interaction lines included.
        /// </summary>
        public static void NotifyInteraction()
        {
            RecordInteraction();
            StopCurrentVoiceLine();
        }

        public static bool TryPlayInteraction(GodVoiceLinePlayer speaker, float reservationSeconds)
        {
            if (speaker == null)
            {
                return false;
            }

            StopCurrentVoiceLine();
            _currentSpeaker = speaker;
            _currentVoiceLineKind = VoiceLineKind.Interaction;
            // For example, at time 20 with 10 seconds, idle lines are blocked until 30 unless a
            // stop clears the reservation.
            _reservedUntil = Time.unscaledTime + reservationSeconds;
            return true;
        }

        public static bool TryPlayIdle(GodVoiceLinePlayer speaker, float quietSeconds, float reservationSeconds)
        {
            if (speaker == null || _playersChoosingRitual > 0)
            {
                return false;
            }

            var unscaledTime = Time.unscaledTime;
            // For example, with quietSeconds 15 and the last interaction at 100, idle lines are
            // refused until 115.
            if (unscaledTime < _reservedUntil || unscaledTime - _lastInteractionTime < quietSeconds)
            {
                return false;
            }

            _currentSpeaker = speaker;
            _currentVoiceLineKind = VoiceLineKind.Idle;
            _reservedUntil = unscaledTime + reservationSeconds;
            return true;
        }

        /// <summary>
        /// The reservation is reset to 0 so the stopped line no longer holds back idle lines; the
        /// quiet time still applies.
        /// </summary>
        private static void StopCurrentVoiceLine()
        {
            if (_currentSpeaker == null)
            {
                _currentVoiceLineKind = VoiceLineKind.None;
                _reservedUntil = 0f;
                return;
            }

            _currentSpeaker.StopVoiceLine();
            _currentSpeaker = null;
            _currentVoiceLineKind = VoiceLineKind.None;
            _reservedUntil = 0f;
        }
    }
}
