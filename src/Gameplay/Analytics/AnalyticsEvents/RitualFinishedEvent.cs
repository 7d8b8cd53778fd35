/*
 * Analytics event sent when a ritual ends, carrying its number, its configuration, whether it
 * failed, and the ritual's analytics counters.
 */
using Bralezo.Scripts.Gameplay.Rituals;
using Unity.Services.Analytics;

namespace Bralezo.Scripts.Gameplay.Analytics.AnalyticsEvents
{
    public class RitualFinishedEvent : AnalyticsGameEvent
    {
        public override string EventName => "RitualFinished";
        
        public int RitualNumber { get; private set; }
        public RitualConfiguration Ritual { get; private set; }
        public bool HasFailed { get; private set; }

        /// <summary>
        /// Holds the ritual's own RitualAnalyticsData object, not a copy, so RitualDuration is
        /// computed when the parameters are added, not when Publish ran.
        /// </summary>
        public RitualAnalyticsData Data { get; private set; }
        public override string ToString()
        {
            return base.ToString() + $", {nameof(RitualNumber)}={RitualNumber}, " +
                   $"{nameof(Ritual)}=" + Ritual.ReadableId + $", " +
                   $"{nameof(HasFailed)}={HasFailed}, " +
                   $"{nameof(Data)}=[{Data}], ";
        }

        public static void Publish(RuntimeRitual ritual, bool failed)
        {
            // A null ritual publishes nothing.
            if (ritual == null)
                return;
            
            new RitualFinishedEvent
            {
                RitualNumber = ritual.RitualNumber,
                Ritual = ritual.Ritual,
                HasFailed = failed,
                Data = ritual.AnalyticsData,
            }.Publish();
        }

        protected override void AddCustomParametersToEvent(CustomEvent customEvent)
        {
            customEvent.Add("ritualNumber", RitualNumber);
            customEvent.Add("ritual", Ritual != null ? Ritual.ReadableId : "none");
            customEvent.Add("hasFailed", HasFailed);
         
            // Appends the duration, death, police intervention and max police level parameters
            // when data is present.
            Data?.AddParametersToEvent(customEvent);
        }
    }
}
