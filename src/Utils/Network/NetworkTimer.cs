using System.Runtime.InteropServices;
using Fusion;
using UnityEngine;

namespace Bralezo.Scripts.Utils.Network
{
    /// <summary>
    /// A networked, rollback-safe timer that stores an absolute end tick (plus an optional start tick for normalization).
    /// 
    /// Use the static factory methods to create timers:
    /// - <see cref="CreateFromSeconds(Fusion.NetworkRunner,float)"/> — derive tick count from a duration in seconds (recommended).
    /// - <see cref="CreateFromTicks(Fusion.NetworkRunner,int)"/> — derive from a tick count directly.
    /// 
    /// Do NOT construct with <c>new NetworkTimer { EndTick = ... }</c> — without a prior call to
    /// <c>CreateFromSeconds</c>/<c>CreateFromTicks</c>, <see cref="StartTick"/> stays at 0 which makes
    /// <see cref="Normalized(Fusion.NetworkRunner)"/> and <see cref="ElapsedTicks(Fusion.NetworkRunner)"/>
    /// return nonsensical partial values.
    /// 
    /// Use the "remaining" family (<see cref="RemainingTicks(Fusion.NetworkRunner)"/>,
    /// <see cref="NormalizedRemaining(Fusion.NetworkRunner)"/>) for UI that should count DOWN (e.g. cooldown bars),
    /// and the "normalized" family for progress bars that count UP.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct NetworkTimer : INetworkStruct
    {
        /// <summary>Absolute tick at which the timer was created. Defaults to 0 only if the struct was zero-initialized.</summary>
        [FieldOffset(0)] public int StartTick;

        /// <summary>Absolute tick at which the timer expires.</summary>
        [FieldOffset(4)] public int EndTick;
        
        /// <summary>
        /// EndTick is 0, so IsRunning is false and ExpiredOrNotRunning is true.
        /// </summary>
        public static NetworkTimer None => default;

        /// <summary>True if a timer has been started (EndTick &gt; 0). Note: not the same as "has not expired" — use <see cref="Expired"/>.</summary>
        public bool IsRunning => EndTick > 0;

        /// <summary>Total duration of the timer in ticks. Requires <see cref="StartTick"/> to have been set by a factory method.</summary>
        public int DurationTicks => EndTick - StartTick;

        /// <summary>Remaining ticks until expiration. Clamped to 0 once the timer has expired (counts DOWN).</summary>
        public int RemainingTicks(NetworkRunner runner) => Mathf.Max(0, EndTick - runner.Tick);

        /// <summary>Elapsed ticks since the timer started. Clamped to [0, duration] so it can't exceed the total on overshoot.</summary>
        public int ElapsedTicks(NetworkRunner runner) => Mathf.Clamp(runner.Tick - StartTick, 0, DurationTicks);

        /// <summary>
        /// Normalized progress in [0,1], counting UP from 0 at <see cref="StartTick"/> to 1 at <see cref="EndTick"/>.
        /// Returns 0 if the timer isn't running or has no duration. Use for progress bars that fill up.
        /// </summary>
        public float Normalized(NetworkRunner runner)
        {
            if (IsRunning == false || DurationTicks <= 0) return 0f;
            // Example: StartTick 100, EndTick 160 and tick 130 give 30 / 60 = 0.5; ticks past 160
            // clamp to 1.
            return Mathf.Clamp01((float)(runner.Tick - StartTick) / DurationTicks);
        }

        /// <summary>
        /// Inverse of <see cref="Normalized"/>, in [0,1], counting DOWN from 1 at <see cref="StartTick"/> to 0 at <see cref="EndTick"/>.
        /// Use for cooldown UI (e.g. an image whose fillAmount should drain to empty as the cooldown expires).
        /// </summary>
        public float NormalizedRemaining(NetworkRunner runner) => 1f - Normalized(runner);

        /// <summary>True if the timer isn't running OR has passed <see cref="EndTick"/>. Convenient for "is the action available now?" branches.</summary>
        public bool ExpiredOrNotRunning(NetworkRunner runner) => IsRunning == false || runner.Tick >= EndTick;

        /// <summary>True only when running AND past <see cref="EndTick"/>. False if the timer was never started.</summary>
        public bool Expired(NetworkRunner runner) => IsRunning && runner.Tick >= EndTick;
        
        /// <summary>
        /// Creates a timer that expires <paramref name="seconds"/> from the current tick.
        /// Duration in ticks is computed as <c>CeilToInt(seconds / DeltaTime)</c> — rounded UP so the timer
        /// never under-shoots its real-time target.
        /// </summary>
        public static NetworkTimer CreateFromSeconds(NetworkRunner runner, float seconds)
        {
            // Example: 0.5 s at a DeltaTime of 0.2 is 2.5 ticks, which rounds up to 3.
            int durationTicks = Mathf.CeilToInt(seconds / runner.DeltaTime);
            return CreateFromTicks(runner, durationTicks);
        }

        /// <summary>Creates a timer that expires exactly <paramref name="durationTicks"/> ticks from the current tick.</summary>
        public static NetworkTimer CreateFromTicks(NetworkRunner runner, int durationTicks)
        {
            // A duration of 0 sets EndTick equal to StartTick, which counts as expired at once if
            // that tick is above 0.
            int startTick = runner.Tick;
            // At tick 0 with a duration of 0, EndTick is 0, which reads as not running.
            return new NetworkTimer { StartTick = startTick, EndTick = startTick + durationTicks };
        }
    }
    
    /// <summary>
    /// Explicit offsets fix the layout as two ints, 8 bytes in total.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct NetworkValueTracker : INetworkStruct
    {
        [FieldOffset(0)] public int CurrentValue;
        [FieldOffset(4)] public int MaxValue;
        /// <summary>
        /// Reached once CurrentValue equals or exceeds MaxValue, so a MaxValue of 0 is reached at a
        /// CurrentValue of 0.
        /// </summary>
        public bool IsMaxReached => CurrentValue >= MaxValue;
    }
}
