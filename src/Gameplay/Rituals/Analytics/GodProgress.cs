/*
 * Tracks one god's ritual progress: a fixed god plus completed and total ritual counters set from
 * outside.
 */
using Bralezo.Scripts.Utils;

namespace Bralezo.Scripts.Gameplay.Rituals.Analytics
{
    public class GodProgress
    {
        public Gods God { get; }
        /// <summary>
        /// One-based; with RitualsCompleted at 2 this reports ritual 3.
        /// </summary>
        public int CurrentRitualNumber => RitualsCompleted + 1;
        public int TotalRitualsToComplete { get; set; }
        public int RitualsCompleted { get; set; }

        public GodProgress(Gods god)
        {
            God = god;
        }
    }
}
