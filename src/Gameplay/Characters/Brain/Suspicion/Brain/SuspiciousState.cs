/*
 * Raises, holds or lowers a non-police actor's suspicion each tick, depending on whether the
 * brain's current target is valid and suspicious for the actor's profile group. It also drives the
 * Curious and Investigating flags and the field-of-view mode. One tracker of the target serves the
 * tick path and a second serves the render path, which moves observer registration, the shocked
 * expression and the look-at when the rendered target changes. The Worried, Investigating,
 * Panicked and Hunting flags and any held target keep the state active, and only hypnosis
 * overrides them. An obsolete worried state that only raises suspicion up to a threshold follows
 * it.
 */
using System;
using Fusion;
using Fusion.Addons.FSM;
using Bralezo.Scripts.Gameplay.Characters.Expressions;
using Bralezo.Scripts.CharacterController.LookAt;
using Bralezo.Scripts.CharacterController.NPC;
using Bralezo.Scripts.Utils;
using Bralezo.Scripts.Utils.Extensions;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters.Brain.Suspicion.Brain
{
    [Serializable]
    public class SuspiciousState : SuspicionState
    {
        private float SuspicionIncreaseRateMultiplier => GameManager.Settings.SharedGameValues.CustomerSuspicionIncreaseRate;

        [SerializeField]
        private float _suspicionDecreaseRate;

        private float SuspicionDecreaseRateMultiplier => GameManager.Settings.SharedGameValues.CustomerSuspicionDecreaseRate;

        [SerializeField]
        private CharacterExpression _shockedExpression;

        /// <summary>
        /// Both trackers read the same getter but keep separate previous values, so the tick path
        /// and the render path each see a target change on their own.
        /// </summary>
        private ValueTracker<ISuspiciousObject> _activeTarget;
        private ValueTracker<ISuspiciousObject> _activeRenderedTarget;

        private TickTimer _curiousTimer;

        private TickTimer _suspiciousObjectLostCountdown;

        /// <summary>
        /// True while the brain still holds any target, including during its grace delay.
        /// </summary>
        private bool ShouldFollowTarget => SuspiciousObject != null;

        /// <summary>
        /// Floor used while Investigating, copied from the profile when investigation starts.
        /// </summary>
        private float _minSuspicionLevelWhileInvestigating;

        protected override void OnInitialize()
        { 
            _activeTarget = new ValueTracker<ISuspiciousObject>(() => SuspiciousObject);
            _activeRenderedTarget = new ValueTracker<ISuspiciousObject>(() => SuspiciousObject);
        }

        protected override bool CanEnterState()
        {
            if (Suspicion.SuspicionProfileGroup == SuspicionProfileGroup.Police)
            {
                return false;
            }
            
            // Enters on a valid suspicious target, or on Worried, Panicked or Hunting even without
            // one.
            var canEnter = SuspiciousObject.IsValidAndSuspiciousFor(Actor, out _);
            
            return canEnter || Actor.HasAnyFlag(NpcBehaviourFlags.Worried | NpcBehaviourFlags.Panicked | NpcBehaviourFlags.Hunting);
        }

        protected override bool CanExitState(IState nextState)
        {
            // Hypnosis overrides every other hold below.
            if (Actor.HasFlag(NpcBehaviourFlags.Hypnotized))
            {
                return true;
            }

            if (ShouldFollowTarget)
            {
                return false;
            }

            if (Actor.HasAnyFlag(NpcBehaviourFlags.Worried | NpcBehaviourFlags.Investigating | NpcBehaviourFlags.Panicked | NpcBehaviourFlags.Hunting))
            {
                return false;
            }

            return true;
        }

        protected override void OnEnterState()
        {
            _curiousTimer = TickTimer.None;
            Actor.SetFlag(NpcBehaviourFlags.SuspicionActive, true);
        }

        protected override void OnFixedUpdate()
        {
            // Panicked or Hunting pins the level at 1 and skips the curiosity and field-of-view
            // updates.
            if (Actor.HasAnyFlag(NpcBehaviourFlags.Panicked | NpcBehaviourFlags.Hunting))
            {
                SetSuspicionLevel(1.0f);
                return;
            }

            var hasTarget = _activeTarget.Get(out var suspiciousObject);
            var isSuspicious = suspiciousObject.IsValidAndSuspiciousFor(Actor, out _);

            // If already curious, a suspicious target clears the countdown; otherwise it starts
            // one. A changed target that is not suspicious clears curiosity only when the brain
            // holds no target.
            if (hasTarget && isSuspicious)
            {
                StartCuriousTimer(suspiciousObject);
            }
            else if (hasTarget && !ShouldFollowTarget)
            {
                Actor.SetFlag(NpcBehaviourFlags.Curious, false);
                _curiousTimer = TickTimer.None;
            }

            CheckCuriousTimer();

            // With a suspicious target the level rises toward the profile cap; when Worried it
            // climbs to 0.35; otherwise it decays toward the floor.
            if (isSuspicious)
            {
                IncreaseSuspicionLevel(suspiciousObject);
            }
            else if (Actor.HasFlag(NpcBehaviourFlags.Worried))
            {
                HandleWorriedSuspicionLevel();
            }
            else
            {
                DecreaseSuspicionLevel();
            }
            
            // Focused view only while curious and the brain's current target is still suspicious.
            if (Actor.HasFlag(NpcBehaviourFlags.Curious)
                && SuspiciousObject.IsValidAndSuspiciousFor(Actor, out _))
            {
                Actor.FieldOfView.SetMode(Bralezo.Scripts.CharacterController.NPC.NpcFieldOfView.FieldOfViewMode.Focused);
            }
            else
            {
                Actor.FieldOfView.SetMode(Bralezo.Scripts.CharacterController.NPC.NpcFieldOfView.FieldOfViewMode.Normal);
            }
        }

        private void IncreaseSuspicionLevel(ISuspiciousObject target)
        {
            // The profile for the actor's group comes out of IsSuspicious, and both the rate and
            // the cap are read from it at the normalized distance.
            target.IsSuspicious(Suspicion.SuspicionProfileGroup, out var suspicionProfile);
            var normalizedDetectionDistance = target.GetNormalizedSuspicionDistance(Actor.transform.position);

            var curveRate = suspicionProfile.GetSuspicionIncreaseRate(normalizedDetectionDistance);
            var maxSuspicion = suspicionProfile.GetMaxSuspicionLevel(normalizedDetectionDistance);

            var increaseRate = curveRate * SuspicionIncreaseRateMultiplier;
            // Example: curve rate 0.5, multiplier 1, DeltaTime 1/60 adds about 0.0083 per tick,
            // clamped between the floor and the profile cap.
            var newSuspicionLevel = Suspicion.CurrentSuspicionLevel + increaseRate * Runner.DeltaTime;

            SetSuspicionLevel(Mathf.Clamp(newSuspicionLevel, GetMinSuspicionLevel(), maxSuspicion));
            
            // Starts investigating once, when the profile agrees at the new level. It clears
            // Curious and sets the floor, so the level stays at or above InvestigateSuspicionLevel
            // while investigating.
            if (!Actor.HasFlag(NpcBehaviourFlags.Investigating)
                && suspicionProfile.ShouldInvestigate(Suspicion.CurrentSuspicionLevel))
            {
                Actor.SetFlag(NpcBehaviourFlags.Investigating, true);
                Actor.SetFlag(NpcBehaviourFlags.Curious, false);
                _minSuspicionLevelWhileInvestigating = suspicionProfile.InvestigateSuspicionLevel;
            }
        }

        private void HandleWorriedSuspicionLevel()
        {
            // With multiplier 1 and DeltaTime 1/60 this adds 0.005 per tick, so it takes about 70
            // ticks to climb from 0 to 0.35. After that the level holds, since the floor becomes
            // the current level.
            if (Suspicion.CurrentSuspicionLevel < 0.35f)
            {
                var newSuspicionLevel = Suspicion.CurrentSuspicionLevel + 0.3f * SuspicionIncreaseRateMultiplier * Runner.DeltaTime;
                Suspicion.SetSuspicionLevel(Mathf.Clamp01(newSuspicionLevel));
            }
        }

        private void DecreaseSuspicionLevel()
        {
            if (CurrentSuspicionLevel.Value > 0)
            {
                
                // Example: rate 0.2, multiplier 1, DeltaTime 0.02 removes 0.004 per tick, never
                // going below GetMinSuspicionLevel.
                SetSuspicionLevel(Mathf.Clamp(CurrentSuspicionLevel.Value - _suspicionDecreaseRate * SuspicionDecreaseRateMultiplier * Runner.DeltaTime, GetMinSuspicionLevel(), 1));
            }
        }

        private float GetMinSuspicionLevel()
        {
            // Floor is 1 when Panicked or Hunting. Otherwise it is the investigation floor, raised
            // to the current level while a target is held or while Worried at 0.35 or above, so
            // the level cannot fall then.
            if (Actor.HasAnyFlag(NpcBehaviourFlags.Panicked | NpcBehaviourFlags.Hunting))
            {
                return 1.0f;
            }

            var min = Actor.HasFlag(NpcBehaviourFlags.Investigating) ? _minSuspicionLevelWhileInvestigating : 0f;

            if (ShouldFollowTarget || (Actor.HasFlag(NpcBehaviourFlags.Worried) && CurrentSuspicionLevel.Value >= 0.35f))
            {
                min = Mathf.Max(min, CurrentSuspicionLevel.Value);
            }

            return min;
        }

        private void StartCuriousTimer(ISuspiciousObject target)
        {
            // Already curious, so no countdown is needed.
            if (Actor.HasFlag(NpcBehaviourFlags.Curious))
            {
                _curiousTimer = TickTimer.None;
                return;
            }

            if (target.IsSuspicious(Suspicion.SuspicionProfileGroup, out var suspicionProfile))
            {
                // The profile builds the countdown; CheckCuriousTimer sets Curious when it
                // expires.
                _curiousTimer = suspicionProfile.CreateCuriousCountdown(Runner);
            }
        }

        private void CheckCuriousTimer()
        {
            // While investigating, the countdown is neither checked nor cleared.
            if (Actor.HasFlag(NpcBehaviourFlags.Investigating))
            {
                return;
            }

            if (_curiousTimer.Expired(Runner))
            {
                Actor.SetFlag(NpcBehaviourFlags.Curious, true);
                _curiousTimer = TickTimer.None;
            }
        }

        protected override void OnExitState()
        {
            // Tick-side teardown only; the render-side cleanup is in OnExitStateRender.
            _activeTarget.Clear();
            
            Actor.SetFlag(NpcBehaviourFlags.Curious, false);
            Actor.SetFlag(NpcBehaviourFlags.SuspicionActive, false);
            Actor.SetFlag(NpcBehaviourFlags.Alerted, false);
            Actor.FieldOfView.SetMode(Bralezo.Scripts.CharacterController.NPC.NpcFieldOfView.FieldOfViewMode.Normal);
        }

        protected override void OnRender()
        {
            // Read before Get so the observer registration can move from the old target to the new
            // one.
            var previousTarget = _activeRenderedTarget.Value;
            
            if (_activeRenderedTarget.Get(out var newTarget))
            {
                GameManager.SuspiciousObjects.RemoveObserver(previousTarget, Actor);
                
                // If the new target is not a valid network object, the expression and look-at are
                // cleared and no observer is added.
                if (newTarget.IsValidNetworkObject())
                {
                    Actor.Expression.ActivateExpression(_shockedExpression);

                    GameManager.SuspiciousObjects.AddObserver(newTarget, Actor);
                    
                    LookAt.SetTarget(newTarget.LookTarget.PrimaryLookTarget);
                }
                else
                {
                    Actor.Expression.ClearExpression(_shockedExpression);
                    
                    LookAt.Clear();
                }
            }
        }

        protected override void OnExitStateRender()
        {
            // Removes the observer from the last rendered target and clears the tracker, so the
            // next entry registers from scratch.
            Actor.Expression.ClearExpression(_shockedExpression);
            LookAt.Clear();
            
            GameManager.SuspiciousObjects.RemoveObserver(_activeRenderedTarget.Value, Actor);
            _activeRenderedTarget.Clear();
        }
    }

    [Obsolete]
    public class WorriedState : SuspicionState
    {
        /// <summary>
        /// The same 0.35 value appears inline in SuspiciousState.
        /// </summary>
        public const float WorriedThreshold = 0.35f;
        
        private readonly float _baseSuspicionIncreaseRate;

        private float SuspicionIncreaseRateMultiplier => GameManager.Settings.SharedGameValues.CustomerSuspicionIncreaseRate;

        public WorriedState(SuspicionBrain suspicion, float baseSuspicionIncreaseRate)
        {
            _baseSuspicionIncreaseRate = baseSuspicionIncreaseRate;
        }

        protected override void OnFixedUpdate()
        {
            // Below the threshold it adds one step clamped to 0–1, so the level can end up
            // slightly above 0.35. At or above the threshold it is left unchanged.
            if (Suspicion.CurrentSuspicionLevel < WorriedThreshold)
            {
                var newSuspicionLevel = Suspicion.CurrentSuspicionLevel + _baseSuspicionIncreaseRate * SuspicionIncreaseRateMultiplier * Runner.DeltaTime;
                Suspicion.SetSuspicionLevel(Mathf.Clamp01(newSuspicionLevel));
            }
        }
    }
}
