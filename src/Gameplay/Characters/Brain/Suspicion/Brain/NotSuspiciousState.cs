/*
 * Idle suspicion state: each tick it lowers suspicion by the constructor's base rate times the
 * shared CustomerSuspicionDecreaseRate and DeltaTime, clamped to 0..1, and it clears the look
 * target on entering.
 */
using Fusion.Addons.FSM;
using Bralezo.Scripts.CharacterController.NPC;
using UnityEngine;
using UnityEngine.Serialization;

namespace Bralezo.Scripts.Gameplay.Characters.Brain.Suspicion.Brain
{
    public class NotSuspiciousState : SuspicionState
    {
        private readonly float _baseSuspicionDecreaseRate;

        private float SuspicionDecreaseRateMultiplier => GameManager.Settings.SharedGameValues.CustomerSuspicionDecreaseRate;

        public NotSuspiciousState(float baseSuspicionDecreaseRate)
        {
            _baseSuspicionDecreaseRate = baseSuspicionDecreaseRate;
        }

        protected override void OnFixedUpdate()
        {
            // Remove suspicion level
            if (Suspicion.CurrentSuspicionLevel > 0f)
            {
                // Example: base rate 0.2 with multiplier 1 removes 0.2 per second of simulation.
                Suspicion.SetSuspicionLevel(Mathf.Clamp01(Suspicion.CurrentSuspicionLevel - _baseSuspicionDecreaseRate * SuspicionDecreaseRateMultiplier * Runner.DeltaTime));
            }
        }

        protected override void OnEnterStateRender()
        {
            LookAt.Clear();
        }
    }
}
