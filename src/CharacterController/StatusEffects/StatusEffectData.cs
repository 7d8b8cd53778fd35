/*
 * Holds one applied status effect: its configuration, a Fusion TickTimer and its duration in
 * seconds. Local timer changes push the owning ActorStatusEffects' network array.
 * UpdateFromNetworkData overwrites timer and duration from a received entry, and ToNetworkData
 * packs them back.
 */
using Fusion;
using Bralezo.Scripts.Utils.Extensions;
using UnityEngine;

namespace Bralezo.Scripts.CharacterController.StatusEffects
{
    public class StatusEffectData
    {
        private readonly ActorStatusEffects _statusEffects;

        public ushort NetworkResourceId { get; }
        public StatusEffectConfiguration StatusEffect { get; }
        public TickTimer Timer { get; private set; }
        public float Duration { get; private set; }

        public StatusEffectData(ActorStatusEffects manager, StatusEffectConfiguration statusEffect,
            float duration = -1)
        {
            _statusEffects = manager;
            StatusEffect = statusEffect;
            NetworkResourceId = statusEffect.ToNetworkResourceId();
            // A negative duration gives TickTimer.None, meaning no timer runs.
            Timer = duration >= 0 ? TickTimer.CreateFromSeconds(manager.Runner, duration) : TickTimer.None;
            Duration = duration;
        }

        public void SetTimer(float duration)
        {
            Timer = duration >= 0
                ? TickTimer.CreateFromSeconds(_statusEffects.Runner, duration)
                : TickTimer.None;
            Duration = duration;
            // Every timer change rewrites the owner's whole networked array.
            _statusEffects.UpdateNetworkData();
        }

        /// <summary>
        /// The timer and Duration are both taken from the network.
        /// </summary>
        internal void UpdateFromNetworkData(StatusEffectNetworkData networkData)
        {
            Timer = networkData.Timer;
            Duration = networkData.Duration;
        }

        internal StatusEffectNetworkData ToNetworkData()
        {
            return new StatusEffectNetworkData
            {
                StatusEffectResourceId = NetworkResourceId,
                Timer = Timer,
                Duration = Duration,
            };
        }

        /// <summary>
        /// The default arm covers TimerNotRunning, so active means no timer is running.
        /// </summary>
        public bool IsActive(NetworkRunner runner)
        {
            return StatusEffect.ActiveStatus switch
            {
                StatusEffectConfiguration.TimerScope.TimerExpiredOrNotRunning => Timer.ExpiredOrNotRunning(runner),
                StatusEffectConfiguration.TimerScope.TimerExpired => Timer.Expired(runner),
                StatusEffectConfiguration.TimerScope.TimerNotExpired => !Timer.Expired(runner),
                // TimerNotRunning
                _ => !Timer.IsRunning,
            };
        }

        /// <summary>
        /// Fraction of the duration left; with Duration 10 and 2.5 seconds remaining it returns
        /// 0.25.
        /// </summary>
        public float GetNormalizedTimeRemaining(NetworkRunner runner)
        {
            float? remaining = Timer.RemainingTime(runner);
            // Returns 0 when no timer is running or the duration is not positive, which also
            // avoids dividing by zero.
            if (remaining == null || Duration <= 0)
            {
                return 0f;
            }

            return Mathf.Clamp01(remaining.Value / Duration);
        }
    }
}
