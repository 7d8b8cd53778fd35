/*
 * Picks a god and then an event for that god by weighted random choice, with weights supplied by
 * callbacks the owner sets before selecting. SelectRandomEvent filters the loaded configurations
 * by god, the curse rule, ritual number and player count, then publishes a PossibilityCheck
 * ConfigureGodEvent so listeners can reject each remaining candidate.
 */
using System;
using System.Collections.Generic;
using Bralezo.Scripts.Utils;
using static Bralezo.Scripts.Utils.RandomUtils;

namespace Bralezo.Scripts.Gameplay.Rituals.GodEvents
{
    public class GodEventSelector
    {
        /// <summary>
        /// The only gods SelectRandomGod can return.
        /// </summary>
        private readonly Gods[] _allPossibleGods =
        {
            Gods.AllSeeingRibEye, Gods.GoldenFreye, Gods.GourdOnRamsEye,
        };

        private readonly List<GodEventConfiguration> _allPossibleEvents = new List<GodEventConfiguration>();
        /// <summary>
        /// Scratch buffer reused and cleared on every SelectRandomEvent call.
        /// </summary>
        private readonly List<GodEventConfiguration> _selectionForGod = new List<GodEventConfiguration>();

        private Func<GodEventConfiguration, float> _eventProbabilityCallback;
        private Func<Gods, float> _godProbabilityCallback;

        public void LoadPossibleEvents(List<GodEventConfiguration> godEvents)
        {
            _allPossibleEvents.Clear();
            _allPossibleEvents.AddRange(godEvents);
        }

        public void SetGodProbabilityCallback(Func<Gods, float> callback)
        {
            _godProbabilityCallback = callback;
        }

        public void SetEventProbabilityCallback(Func<GodEventConfiguration, float> callback)
        {
            _eventProbabilityCallback = callback;
        }

        public Gods SelectRandomGod() => RandomUtils.GetWeightedRandom(_allPossibleGods, _godProbabilityCallback);

        public GodEventConfiguration SelectRandomEvent(Gods god,
                                                       int ritualNumber)
        {
            _selectionForGod.Clear();

            // One event object is reused for all candidates, with only EventConfiguration swapped
            // before each publish.
            var eventForGodEvent = new ConfigureGodEvent(god, ConfigureGodEvent.Mode.PossibilityCheck);
            // Curse events are never offered against the god currently in CurrentGod.
            bool currentGodAffected = god == (Gods)GameManager.God.CurrentGod;

            foreach (var eventConfig in _allPossibleEvents)
            {
                if (!eventConfig.IsPossibleForGod(god))
                    continue;

                if (currentGodAffected && eventConfig.EventType == GodEventType.Curse)
                    continue;

                if (ritualNumber < eventConfig.RitualNumberThreshold)
                    continue;

                if (GameManager.DifficultyPlayerCount < eventConfig.PlayerCountThreshold)
                    continue;

                eventForGodEvent.EventConfiguration = eventConfig;
                eventForGodEvent.Publish();

                if (eventForGodEvent.IsValid)
                    _selectionForGod.Add(eventConfig);
            }

            return RandomUtils.GetWeightedRandom(_selectionForGod, _eventProbabilityCallback);
        }
    }
}
