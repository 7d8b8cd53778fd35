/*
 * Holds the tuning data for how NPCs react to one kind of suspicious thing. It sets whether the
 * thing counts at all, its priority against other targets, and the delays before curiosity and
 * investigation. It also holds distance curves for how fast suspicion grows and how high it may
 * go. Callers pass a distance normalized to 0..1 into the curve lookups and compare an accumulated
 * level against the investigation threshold.
 */
using Bralezo.Scripts.Systems;
using Bralezo.Scripts.Gameplay.Inventory;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters.Brain.Suspicion
{
    [CreateAssetMenu(menuName = "Bralezo/Misc/Suspicion Profile")]
    public class SuspicionProfile : IdentifiableScriptableObject
    {
        [Tooltip("Higher priority objects will replace lower.")]
        public int DetectionPriority;
        [Tooltip("Uncheck to ignore this suspicion profile altogether.")]
        public bool IsSuspicious = true;
        [Space]
        [Tooltip("How long should an npc be watching this object before they move into curious state? 0 = instant, negative = never")]
        public float DelayBeforeCurious = 1f;
        [Tooltip("How long should an npc be curious before moving into investigation?")]
        public float DelayBeforeInvestigation = 1f;
        [Tooltip("How much do we allow suspicion level to increase for a single object being watched?")]
        public float SuspicionLevelIncreasePerObject = 1f;
        [Tooltip("How much/second does suspicion level increase, based on normalized distance?")]
        public AnimationCurve IncreaseRateByDistance;
        [Tooltip("What can be the max suspicion level, based on normalized distance?")]
        public AnimationCurve MaxSuspicionByDistance;
        [Tooltip("As of what total suspicion level should this object be investigated?")]
        public float InvestigateSuspicionLevel = 0.5f;

        /// <summary>
        /// A negative delay yields TickTimer.None, so no curious countdown ever runs. A zero or
        /// positive delay starts a tick timer of that many seconds on the given runner.
        /// </summary>
        public Fusion.TickTimer CreateCuriousCountdown(Fusion.NetworkRunner networkRunner)
        {
            return DelayBeforeCurious >= 0
                ? Fusion.TickTimer.CreateFromSeconds(networkRunner, DelayBeforeCurious)
                : Fusion.TickTimer.None;
        }

        /// <summary>
        /// The threshold is inclusive: with the default 0.5, a level of exactly 0.5 already
        /// triggers investigation.
        /// </summary>
        public bool ShouldInvestigate(float suspicionLevel) => suspicionLevel >= InvestigateSuspicionLevel;
        /// <summary>
        /// Both curves are sampled at the normalized distance, where 0 is at the observer and 1 is
        /// at or beyond the object's detection range.
        /// </summary>
        public float GetSuspicionIncreaseRate(float normalizedDistance) => IncreaseRateByDistance.Evaluate(normalizedDistance);
        public float GetMaxSuspicionLevel(float normalizedDistance) => MaxSuspicionByDistance.Evaluate(normalizedDistance);
    }
}
