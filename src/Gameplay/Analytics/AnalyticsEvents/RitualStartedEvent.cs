/*
 * Analytics event sent when a ritual begins, recording the active ritual's number and
 * configuration.
 */
using Bralezo.Scripts.Gameplay.Rituals;
using Unity.Services.Analytics;

namespace Bralezo.Scripts.Gameplay.Analytics.AnalyticsEvents
{
    public class RitualStartedEvent : AnalyticsGameEvent
    {
        public override string EventName => "RitualStarted";
        
        public int RitualNumber { get; private set; }
        public RitualConfiguration Ritual { get; private set; }

        public override string ToString()
        {
            return base.ToString() + $", {nameof(RitualNumber)}={RitualNumber}, " +
                   $"{nameof(Ritual)}=" + Ritual.ReadableId;
        }

        protected override void AddCustomParametersToEvent(CustomEvent customEvent)
        {
            customEvent.Add("ritualNumber", RitualNumber);
            customEvent.Add("ritual", Ritual != null ? Ritual.ReadableId : "none");
        }

        /// <summary>
        /// Reads GameManager's active runtime ritual, so a ritual must be active when this is
        /// called. The cast is needed because this static parameterless Publish hides the inherited
        /// instance Publish, and calling Publish on the new object would otherwise bind to the
        /// static one.
        /// </summary>
        public static void Publish()
        {
            ((GameEvents.GameEvent)new RitualStartedEvent
            {
                RitualNumber = GameManager.Ritual.ActiveRuntimeRitual.Value.RitualNumber,
                Ritual = GameManager.Ritual.ActiveRuntimeRitual.Value.Ritual,
            }).Publish();
        }
    }
}
