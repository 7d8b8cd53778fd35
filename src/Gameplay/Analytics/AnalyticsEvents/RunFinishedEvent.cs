/*
 * Analytics event sent when a run ends, with the reason sent as its enum name (e.g. "Failed") and
 * the ritual number reached.
 */
using Unity.Services.Analytics;

namespace Bralezo.Scripts.Gameplay.Analytics.AnalyticsEvents
{
    public class RunFinishedEvent : AnalyticsGameEvent
    {
        public enum RunFinishedReason
        {
            Cancelled,
            Failed,
            Completed
        }
        
        public RunFinishedReason FinishReason { get; private set; }

        public override string EventName => "RunFinished";
        public int LastRitualNumber { get; private set; }

        protected override void AddCustomParametersToEvent(CustomEvent customEvent)
        {
            customEvent.Add("finishReason", FinishReason.ToString());
            customEvent.Add("lastRitualNumber", LastRitualNumber);
        }

        public override string ToString()
        {
            return base.ToString() + $", {nameof(FinishReason)}={FinishReason}, " +
                   $"{nameof(LastRitualNumber)}={LastRitualNumber}";
        }

        /// <summary>
        /// The last ritual number is read from GameManager at the moment of publishing.
        /// </summary>
        public static void Publish(RunFinishedReason reason)
        {
            new RunFinishedEvent
            {
                FinishReason = reason,
                LastRitualNumber = GameManager.Ritual.CurrentRitualNumber
            }.Publish();
        }
    }
}
