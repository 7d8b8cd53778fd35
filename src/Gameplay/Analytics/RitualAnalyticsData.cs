/*
 * Per-ritual analytics counters that other code increments during a ritual; they are written as
 * parameters of the ritual-finished event.
 */
using Unity.Services.Analytics;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Analytics
{
    public class RitualAnalyticsData
    {
        /// <summary>
        /// Computed on each read from unscaled time, so time-scale changes do not affect it; e.g. a
        /// start of 100.2 and a current time of 190.9 give 90.7, reported as 91.
        /// </summary>
        public int RitualDuration => Mathf.RoundToInt(Time.unscaledTime - RitualStartTime);
        
        public float RitualStartTime { get; set; }
        public int PlayerDeaths { get; set; }
        public int PoliceInterventionCount { get; set; }

        public int MaxPoliceLevel { get; set; }
        
        public override string ToString()
        {
            return $"{nameof(RitualDuration)}={RitualDuration}, " +
                   $"{nameof(PlayerDeaths)}={PlayerDeaths}, " +
                   $"{nameof(PoliceInterventionCount)}={PoliceInterventionCount}, " +
                   $"{nameof(MaxPoliceLevel)}={MaxPoliceLevel}";
        }

        public void AddParametersToEvent(CustomEvent customEvent)
        {
            customEvent.Add("ritualDuration", RitualDuration);
            customEvent.Add("playerDeaths", PlayerDeaths);
            customEvent.Add("policeInterventionCount", PoliceInterventionCount);
            customEvent.Add("maxPoliceLevel", MaxPoliceLevel);
        }
    }
}
