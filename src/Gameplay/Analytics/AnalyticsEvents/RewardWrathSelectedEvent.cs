/*
 * Analytics event recording which reward and wrath were chosen for a given ritual number. The
 * static Publish fills the properties and hands the event to the inherited publish path, and each
 * configuration is reported by ReadableId, or "none" when absent.
 */
using Bralezo.Scripts.Gameplay.Rituals;
using Unity.Services.Analytics;

namespace Bralezo.Scripts.Gameplay.Analytics.AnalyticsEvents
{
    public class RewardWrathSelectedEvent : AnalyticsGameEvent
    {
        public override string EventName => "RewardWrathSelected";
        
        public int RitualNumber { get; private set; }
        public RitualRewardConfiguration Reward { get; private set; }
        public RitualRewardConfiguration Wrath { get; private set; }

        protected override void AddCustomParametersToEvent(CustomEvent customEvent)
        {
            customEvent.Add("ritualNumber", RitualNumber);
            customEvent.Add("reward", Reward != null ? Reward.ReadableId : "none");
            customEvent.Add("wrath", Wrath != null ? Wrath.ReadableId : "none");
        }

        /// <summary>
        /// Used for logging; a missing reward or wrath prints as an empty value here, unlike the
        /// "none" sent to analytics.
        /// </summary>
        public override string ToString()
        {
            return base.ToString() + $", {nameof(RitualNumber)}={RitualNumber}, " +
                   $"{nameof(Reward)}=" + Reward?.ReadableId + $", " +
                   $"{nameof(Wrath)}=" + Wrath?.ReadableId;
        }

        public static void Publish(int ritualNumber, RitualRewardConfiguration reward, RitualRewardConfiguration wrath)
        {
            new RewardWrathSelectedEvent
            {
                RitualNumber = ritualNumber,
                Reward = reward,
                Wrath = wrath,
            }.Publish();
        }
    }
}
