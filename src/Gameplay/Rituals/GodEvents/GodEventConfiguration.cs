/*
 * Holds the tunable settings for one kind of god event and turns the number of times it has been
 * chosen into a selection weight. GetProbability decays InitialProbability geometrically by
 * ProbabilityMultiplier per prior call, and IsPossibleForGod tests a god against the PossibleGods
 * flag mask.
 */
using Bralezo.Scripts.Audio;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.Systems;
using Bralezo.Scripts.Utils;
using UnityEngine;
using static Bralezo.Scripts.GameStateManager;
using static Bralezo.Scripts.Utils.RandomUtils;

namespace Bralezo.Scripts.Gameplay.Rituals.GodEvents
{
    public abstract class GodEventConfiguration : IdentifiableScriptableObject
    {
        #region Constants

        /// <summary>
        /// Floor for decayed weights, so an event that can repeat never drops to exactly zero.
        /// </summary>
        public const float LowestProbability = 0.0001f;

        #endregion

        #region Fields

        public string Title;
        public GodEventType EventType;
        [Tooltip("Automatically cancel active events on this gamestate.")]
        public GameState CancelOnGameState = GameState.RitualReadyToComplete;
        public float TimeToComplete = 120f;
        [Tooltip("Minimum ritual number before this god event can appear.")]
        public int RitualNumberThreshold = 0;
        [Tooltip("Minimum number of players before this event can appear.")]
        public int PlayerCountThreshold = 1;
        public GodFlags PossibleGods = GodFlags.AllGods;
        public VoiceLineGodConfig EventStartVoiceLine;
        [Tooltip("High enough values ensure that a weighted distribution stays relevant longer.")]
        public float InitialProbability = 1_000_000f;
        [Tooltip("How much is the probability reduced after this event has been called? 1 = probability stays the same, 0 = one time event")]
        [Min(0)]
        public float ProbabilityMultiplier = 0.5f;

        #endregion

        #region Methods

        /// <summary>
        /// Example: InitialProbability 1,000,000, multiplier 0.5, timesCalled 3 gives 125,000. A
        /// multiplier of 1 or more skips the decay, and a multiplier of 0 returns exactly 0 after
        /// any call, bypassing the floor.
        /// </summary>
        public float GetProbability(int timesCalled)
        {
            if (ProbabilityMultiplier >= 1)
                return InitialProbability;
            if (ProbabilityMultiplier == 0 && timesCalled > 0)
                return 0;

            return Mathf.Max(LowestProbability, InitialProbability * Mathf.Pow(ProbabilityMultiplier, timesCalled));
        }

        /// <summary>
        /// HasFlag is true only when every bit of the cast god value is set in PossibleGods.
        /// </summary>
        public bool IsPossibleForGod(Gods god) => PossibleGods.HasFlag((GodFlags)god);

        #endregion
    }
}
