/*
 * Analytics event marking the start of a run; it adds no parameters beyond the shared run context.
 */
using Unity.Services.Analytics;

namespace Bralezo.Scripts.Gameplay.Analytics.AnalyticsEvents
{
    public class RunStartedEvent : AnalyticsGameEvent
    {
        public override string EventName => "RunStarted";
        
        protected override void AddCustomParametersToEvent(CustomEvent customEvent)
        {
        }

        /// <summary>
        /// Casts to GameEvent so the call reaches the inherited instance Publish instead of this
        /// static one.
        /// </summary>
        public static void Publish()
        {
            ((GameEvents.GameEvent)new RunStartedEvent()).Publish();
        }
    }
}
