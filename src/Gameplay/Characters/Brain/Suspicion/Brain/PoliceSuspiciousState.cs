/*
 * Suspicion state used only by NPCs in the Police profile group: it raises suspicion while a
 * suspicious object is targeted, lowers it otherwise, and sets the Curious and Investigating flags
 * by how long the current target has been held. Per tick, OnFixedUpdate detects target changes
 * through _activeTarget, may memorize the previous target, and records the tick and level at
 * selection. It then calls IncreaseSuspicionLevel, or the worried path or the decay path when
 * there is no target. Each clamp takes its floor from GetMinSuspicionLevel. Per frame, OnRender
 * follows the rendered target separately and moves this NPC's observer registration in the
 * SuspiciousObjectTracker.
 */
using System;
using Fusion;
using Fusion.Addons.FSM;
using GodspearP.SceneTransitions;
using Bralezo.Scripts.CharacterController.NPC;
using Bralezo.Scripts.Gameplay.Characters.Expressions;
using Bralezo.Scripts.Utils;
using Bralezo.Scripts.Utils.Extensions;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Bralezo.Scripts.Gameplay.Characters.Brain.Suspicion.Brain
{
    [Serializable]
    public class PoliceSuspiciousState : SuspicionState
    {
        [SerializeField, Tooltip("How much does suspicion level increase per investigated target?")] 
        private float _suspicionLevelPerTarget = 0.2f;
        [SerializeField, Tooltip("How much should suspicion level increase before memorizing a target?")] 
        private float _minSuspicionLevelBeforeMemory = 0.05f;
        /// <summary>
        /// Targets held here are skipped by the increase step, so a memorized object no longer
        /// raises suspicion.
        /// </summary>
        [SerializeField] private SuspiciousObjectMemory _memory;
        [SerializeField] private float _suspicionDecreaseRate;
        [SerializeField] private CharacterExpression _shockedExpression;

        /// <summary>
        /// Two trackers read the same SuspiciousObject, one in the simulation tick and one in
        /// rendering, so each side sees its own target change.
        /// </summary>
        private ValueTracker<ISuspiciousObject> _activeTarget;
        private ValueTracker<ISuspiciousObject> _activeRenderedTarget;

        private TickTimer _curiousTimer;
        private TickTimer _suspiciousObjectLostCountdown;
        /// <summary>
        /// Tick and suspicion level captured when the current target was selected; they cap the
        /// increase for each object and time the Curious and Investigating delays.
        /// </summary>
        private Tick _targetSelectedTick;
        private float _targetSelectedSuspicionLevel;

        private float _minSuspicionLevelWhileInvestigating;

        private float SuspicionIncreaseRateMultiplier => GameManager.Settings.SharedGameValues.CustomerSuspicionIncreaseRate;
        private float SuspicionDecreaseRateMultiplier => GameManager.Settings.SharedGameValues.CustomerSuspicionDecreaseRate;

        private bool ShouldFollowTarget => SuspiciousObject != null;
        
        protected override void OnInitialize()
        {
            _activeTarget = new ValueTracker<ISuspiciousObject>( () => SuspiciousObject);
            _activeRenderedTarget = new ValueTracker<ISuspiciousObject>(() => SuspiciousObject);
        }

        protected override bool CanEnterState()
        {
            // Only NPCs in the Police group use this state.
            if (Suspicion.SuspicionProfileGroup != SuspicionProfileGroup.Police)
                return false;
            
            return SuspiciousObject.IsValidAndSuspiciousFor(Actor, out _) || Actor.HasAnyFlag(NpcBehaviourFlags.Worried | NpcBehaviourFlags.Panicked | NpcBehaviourFlags.Hunting);
        }

        protected override bool CanExitState(IState nextState)
        {
            // Hypnosis overrides every other rule, so the hypnotized state can take over even
            // while a target is followed.
            if (Actor.HasFlag(NpcBehaviourFlags.Hypnotized))
                return true;
            
            if (ShouldFollowTarget)
                return false;
            
            // Investigating blocks leaving even though it does not allow entering.
            if (Actor.HasAnyFlag(NpcBehaviourFlags.Worried | NpcBehaviourFlags.Investigating | NpcBehaviourFlags.Panicked | NpcBehaviourFlags.Hunting))
                return false;

            return true;
        }

        protected override void OnEnterState()
        {
            _curiousTimer = TickTimer.None;
            Actor.SetFlag(NpcBehaviourFlags.SuspicionActive);
        }

        protected override void OnFixedUpdate()
        {
            // Panicked or Hunting pins suspicion at 1 and skips target tracking and flag updates
            // for this tick.
            if (Actor.HasAnyFlag(NpcBehaviourFlags.Panicked | NpcBehaviourFlags.Hunting))
            {
                SetSuspicionLevel(1f);
                return;
            }

            // When Get reports a target change, the previous target is offered to memory and the
            // selection tick and level restart for the new one.
            if (_activeTarget.Get(out var currentTarget))
            {
                AddToMemoryIfPossible(_activeTarget.PreviousValue, _minSuspicionLevelBeforeMemory);
                _targetSelectedTick = Runner.Tick;
                _targetSelectedSuspicionLevel = CurrentSuspicionLevel.Value;
            }

            // Update suspicion level based on the current target
            if (currentTarget.IsValidAndSuspiciousFor(Actor, out _) && !_memory.Contains(currentTarget))
            {
                // Memorized targets, and targets no longer valid or suspicious for this NPC, add
                // nothing.
                IncreaseSuspicionLevel(currentTarget);
            }

            // With no target, Curious is dropped; Worried NPCs climb toward 0.35 and the others
            // decay toward their floor.
            if (ShouldFollowTarget == false)
            {
                Actor.SetFlag(NpcBehaviourFlags.Curious, false);

                if (Actor.HasFlag(NpcBehaviourFlags.Worried))
                    HandleWorriedSuspicionLevel();
                else
                    DecreaseSuspicionLevel();
            }
        }

        private void IncreaseSuspicionLevel(ISuspiciousObject target)
        {
            // The bool result is ignored because the caller has already checked that the target is
            // suspicious for this NPC.
            target.IsSuspicious(Suspicion.SuspicionProfileGroup, out var profile);
            
            // Non-actor targets stop raising suspicion once the level has gained
            // SuspicionLevelIncreasePerObject since selection; for example, a target selected at
            // 0.2 with 0.3 per object stops adding at about 0.5. Suspicious actors have no such
            // cap.
            if (target is SuspiciousActor || CurrentSuspicionLevel - _targetSelectedSuspicionLevel < profile.SuspicionLevelIncreasePerObject)
            {
                var normalizedDistance = target.GetNormalizedSuspicionDistance(Actor.transform.position);
                var suspicionIncreaseRate = profile.GetSuspicionIncreaseRate(normalizedDistance);
                // Taking the max with the current level keeps the clamp from lowering suspicion
                // when the profile's distance cap is below it; for example, at current 0.4 with
                // cap 0.3 the upper bound becomes 0.4.
                var maxSuspicionLevel = Mathf.Max(profile.GetMaxSuspicionLevel(normalizedDistance), CurrentSuspicionLevel.Value);
            
                // Example: level 0.3, rate 0.6, multiplier 1 and DeltaTime 1/60 give 0.31 before
                // clamping.
                float finalSuspicionLevel = Suspicion.CurrentSuspicionLevel + suspicionIncreaseRate * SuspicionIncreaseRateMultiplier * Runner.DeltaTime;

                SetSuspicionLevel(Mathf.Clamp(finalSuspicionLevel, GetMinSuspicionLevel(), maxSuspicionLevel));
            }

            // Seconds since selection. Example: 150 ticks at a tick rate of 60 is 2.5 s, which
            // with DelayBeforeCurious 1 and DelayBeforeInvestigation 2 sets Curious; past 3 s
            // Investigating replaces it.
            var timeInDeltaSeconds = (Runner.Tick - _targetSelectedTick) / (float)Runner.TickRate;
            if (timeInDeltaSeconds > profile.DelayBeforeCurious + profile.DelayBeforeInvestigation)
            {
                Actor.SetFlag(NpcBehaviourFlags.Investigating);
                Actor.SetFlag(NpcBehaviourFlags.Curious, false);
            }
            else if(timeInDeltaSeconds > profile.DelayBeforeCurious)
            {
                Actor.SetFlag(NpcBehaviourFlags.Curious);
            }
        }

        private void AddToMemoryIfPossible(ISuspiciousObject target, float suspicionIncreaseThreshold)
        {
            // Memorizes only when the level rose by more than the threshold while the previous
            // target was selected.
            if (CanAddToMemory(target) && (CurrentSuspicionLevel - _targetSelectedSuspicionLevel) > suspicionIncreaseThreshold)
            {
                _memory.Add(_activeTarget.PreviousValue);
            }
        }

        private bool CanAddToMemory(ISuspiciousObject target)
        {
            // Invalid objects, suspicious actors and suspicious items are never memorized, so they
            // can raise suspicion again when they are selected again.
            if (!target.IsValidUnityObject())
                return false;

            if (target is SuspiciousActor or SuspiciousItem)
                return false;
            
            return true;
        }

        private void HandleWorriedSuspicionLevel()
        {
            // Raises a worried NPC at 0.3 per second, times the multiplier, until it reaches 0.35;
            // from 0 that takes about 1.2 s, and the level then stops rising.
            if (Suspicion.CurrentSuspicionLevel < 0.35f)
            {
                Suspicion.SetSuspicionLevel(Mathf.Clamp01(Suspicion.CurrentSuspicionLevel + 0.3f * SuspicionIncreaseRateMultiplier * Runner.DeltaTime));
            }
        }

        private void DecreaseSuspicionLevel()
        {            
            // Remove suspicion level
            if (CurrentSuspicionLevel.Value > 0f)
            {
                // Decay stops at the floor from GetMinSuspicionLevel, so an Investigating NPC
                // keeps at least _minSuspicionLevelWhileInvestigating.
                SetSuspicionLevel(Mathf.Clamp(CurrentSuspicionLevel.Value - _suspicionDecreaseRate * SuspicionDecreaseRateMultiplier * Runner.DeltaTime, GetMinSuspicionLevel(), 1f));
            }
        }

        private float GetMinSuspicionLevel()
        {
            // Floors are applied in order, and later ones can only raise the result: 1 for
            // Panicked or Hunting, then the investigating minimum, then the current level while
            // following a target or while Worried at 0.35 or above, which blocks any drop.
            // Example: Investigating with minimum 0.2 while following a target at 0.5 gives 0.5.
            if (Actor.HasAnyFlag(NpcBehaviourFlags.Panicked | NpcBehaviourFlags.Hunting))
                return 1f;
            
            var minSuspicionLevel = 0f;

            if (Actor.HasFlag(NpcBehaviourFlags.Investigating))
            {
                minSuspicionLevel = _minSuspicionLevelWhileInvestigating;
            }
            
            if (ShouldFollowTarget || (Actor.HasFlag(NpcBehaviourFlags.Worried) && CurrentSuspicionLevel.Value >= 0.35f))
            {
                minSuspicionLevel = Mathf.Max(minSuspicionLevel, CurrentSuspicionLevel.Value);
            }
            
            return minSuspicionLevel;
        }

        private void StartCuriousTimer(ISuspiciousObject target)
        {
            // An NPC that is already Curious needs no countdown, so the timer is cleared.
            if (Actor.HasFlag(NpcBehaviourFlags.Curious))
            {
                _curiousTimer = TickTimer.None;
                return;
            }
            
            if (target.IsSuspicious(Suspicion.SuspicionProfileGroup, out var profile))
            {
                _curiousTimer = profile.CreateCuriousCountdown(Runner);
            }
        }

        private void CheckCuriousTimer()
        {
            if (Actor.HasFlag(NpcBehaviourFlags.Investigating))
                return;
            
            // The timer is reset after setting Curious so it fires once; Investigating NPCs never
            // become Curious this way.
            if (_curiousTimer.Expired(Runner))
            {
                Actor.SetFlag(NpcBehaviourFlags.Curious);
                _curiousTimer = TickTimer.None;
            }
        }

        protected override void OnExitState()
        {
            // Clearing the tracker lets the next entry see its target as a change.
            _activeTarget.Clear();
            Actor.SetFlag(NpcBehaviourFlags.Curious, false);
            Actor.SetFlag(NpcBehaviourFlags.SuspicionActive, false);
            Actor.SetFlag(NpcBehaviourFlags.Alerted, false);
            Actor.FieldOfView.SetMode(NpcFieldOfView.FieldOfViewMode.Normal);
        }

        protected override void OnRender()
        {
            // Read before Get moves the tracker on, so the old target can still be unregistered.
            var lastTarget = _activeRenderedTarget.Value;
            if (_activeRenderedTarget.Get(out var activeTarget))
            {
                // This observer registration is what the SuspiciousObjectTracker reports to
                // highlight listeners.
                GameManager.SuspiciousObjects.RemoveObserver(lastTarget, Actor);
                
                // A new target that is not a valid network object clears the shocked expression
                // and the gaze instead.
                if (activeTarget.IsValidNetworkObject())
                {
                    Actor.Expression.ActivateExpression(_shockedExpression);
                    GameManager.SuspiciousObjects.AddObserver(activeTarget, Actor);
                    LookAt.SetTarget(activeTarget.LookTarget.PrimaryLookTarget);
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
            Actor.Expression.ClearExpression(_shockedExpression);
            LookAt.Clear();
            // Unregisters from the last rendered target so the tracker stops counting this NPC
            // once the state ends.
            GameManager.SuspiciousObjects.RemoveObserver(_activeRenderedTarget.Value, Actor);
            _activeRenderedTarget.Clear();
        }
    }
}
