/*
 * Throttles per-tick work to a rate per second, staggering objects across ticks by their id.
 */
using System;
using Fusion;

namespace Bralezo.Scripts.Utils.Extensions
{
    public static class NetworkObjectExtensions
    {
        public static bool SkipCurrentTick(this NetworkObject networkObject, int timesPerSecond = 1)
        {
            if (timesPerSecond == 0)
                return true;
            
            // Example: tick rate 60 at 2 per second gives an interval of 30. A rate of zero always
            // skips.
            int ticksInterval = Math.Max(1, networkObject.Runner.TickRate / timesPerSecond);
            return (networkObject.Runner.Tick % ticksInterval != (long)networkObject.Id.Raw % ticksInterval);
        }
    }
}
