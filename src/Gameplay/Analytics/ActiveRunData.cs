/*
 * Holds the state of the current run for analytics: run counter, try count, start times and a busy
 * flag. Durations are whole seconds of unscaled time since each start, rounded.
 */
using Bralezo.Scripts.Utils.ValueReferences;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Analytics
{
    public class ActiveRunData
    {
        public ValueReference<int> RunCount { get; } = new();
        public int TryCount { get; set; }
        public float RunStartTime { get; set; }
        public float TryStartTime { get; set; }
        public int RunDuration => Mathf.RoundToInt(Time.unscaledTime - RunStartTime);
        public int TryDuration => Mathf.RoundToInt(Time.unscaledTime - TryStartTime);
        public bool IsBusy { get; set; }
    }
}
