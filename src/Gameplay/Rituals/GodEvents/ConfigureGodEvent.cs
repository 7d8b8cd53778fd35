/*
 * Carries a god-event setup request to listening handlers in one of three modes. Handlers such as
 * BaseGodEventHandler answer by setting IsValid to true, and in Configuration and LoadExisting
 * they also attach themselves to GodEvent.
 */
using Bralezo.Scripts.Gameplay.GameEvents;
using Bralezo.Scripts.Utils;

namespace Bralezo.Scripts.Gameplay.Rituals.GodEvents
{
    public class ConfigureGodEvent : GameEvent
    {
        public enum Mode
        {
            PossibilityCheck,

            Configuration,

            LoadExisting
        }

        public RuntimeGodEvent GodEvent { get; }
        public Gods God { get; set; }
        public GodEventConfiguration EventConfiguration { get; set; }

        public Mode ConfigurationMode { get; }
        /// <summary>
        /// IsValid is reset to false before each publish, so the event is valid only when a
        /// handler accepts it.
        /// </summary>
        public bool IsValid { get; set; } = true;

        /// <summary>
        /// Leaves GodEvent null. PossibilityCheck reads only God and EventConfiguration, while the
        /// handler's Configuration and LoadExisting branches use GodEvent.
        /// </summary>
        public ConfigureGodEvent(Gods god, Mode configurationMode)
        {
            God = god;
            ConfigurationMode = configurationMode;
        }

        /// <summary>
        /// Copies God and EventConfiguration from the runtime event so handlers check against its
        /// own values. godEvent must not be null.
        /// </summary>
        public ConfigureGodEvent(RuntimeGodEvent godEvent, Mode configurationMode)
        {
            GodEvent = godEvent;
            God = GodEvent.God;
            EventConfiguration = GodEvent.EventConfiguration;
            ConfigurationMode = configurationMode;
        }

        public override void PrepareForPublish()
        {
            IsValid = false;
        }
    }
}
