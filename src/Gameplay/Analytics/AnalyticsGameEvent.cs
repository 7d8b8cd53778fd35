/*
 * Base for analytics events. Every subclass carries the same run context (run and try counts,
 * durations, difficulty player count), captured from GameManager just before publishing, plus
 * parameters of its own. AddParametersToEvent writes the shared fields and then the subclass's
 * fields into one Unity Analytics CustomEvent. ToString produces the log line that subclasses
 * extend.
 */
using Bralezo.Scripts.Gameplay.GameEvents;
using Unity.Services.Analytics;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Analytics
{
    public abstract class AnalyticsGameEvent : GameEvent
    {
        /// <summary>
        /// Becomes the name of the CustomEvent that the listener sends.
        /// </summary>
        public abstract string EventName { get; }
        
        public int RunCount { get; set; }
        public int TryCount { get; set; }
        
        public int RunDuration { get; set; }
        public int TryDuration { get; set; }
        
        public int DifficultyPlayerCount { get; set; }

        public override void
            PrepareForPublish() // Gets called before publishing. Can be overridden to ensure the GameEvent contains data when it is published (i.e. query game state and store data)
        {
            // Copied at publish time, so the values reflect the run state when the event fires.
            RunCount = (int)GameManager.ActiveRunData.RunCount;
            TryCount = GameManager.ActiveRunData.TryCount;
            RunDuration = GameManager.ActiveRunData.RunDuration;
            TryDuration = GameManager.ActiveRunData.TryDuration;
            DifficultyPlayerCount = GameManager.DifficultyPlayerCount;
        }

        public override string ToString()
        {
            return GetType().Name + ": " +
                   $"{nameof(RunCount)}={RunCount}, " +
                   $"{nameof(TryCount)}={TryCount}, " +
                   $"{nameof(RunDuration)}={RunDuration}, " +
                   $"{nameof(TryDuration)}={TryDuration}, " +
                   $"{nameof(DifficultyPlayerCount)}={DifficultyPlayerCount}";
        }

        public void AddParametersToEvent(CustomEvent customEvent)
        {
            // Shared parameters are added before the subclass's, both into the same event.
            AddBaseParametersToEvent(customEvent);
            AddCustomParametersToEvent(customEvent);
        }

        private void AddBaseParametersToEvent(CustomEvent customEvent)
        {
            customEvent.Add("runCount", RunCount);
            customEvent.Add("tryCount", TryCount);
            customEvent.Add("runDuration", RunDuration);
            customEvent.Add("tryDuration", TryDuration);
            customEvent.Add("difficultyPlayerCount", DifficultyPlayerCount);
        }

        protected abstract void AddCustomParametersToEvent(CustomEvent customEvent);
    }
}
