/*
 * Makes an actor a suspicious object whose profile set is rebuilt every network tick on the state
 * authority. A dead actor loads only the dead profile set. Otherwise the set is cleared and
 * overrides are layered in this order: the held item's holder profile, the chanting profile while
 * chanting is active, then the movement profile when a player sprints on the ground. On despawn
 * the actor removes itself from the game manager's suspicious object collection.
 */
using Fusion;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.CharacterController.Abilities.Chant;
using Bralezo.Scripts.CharacterController.NPC;
using Bralezo.Scripts.Gameplay.Health;
using Bralezo.Scripts.Gameplay.Inventory;
using JetBrains.Annotations;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters.Brain.Suspicion
{
    [RequireComponent(typeof(ActorController))]
    public class SuspiciousActor : ActorNetworkComponent, ISuspiciousObject
    {
        [UsedImplicitly]
        [SerializeField] [Tooltip("How close should npcs get when investigating this actor?")]
        private float _approachDistance = 3f;
        [UsedImplicitly]
        [SerializeField] [Tooltip("From what distance could this actor be identified as suspicious?")]
        private float _maxDetectionDistance = 10f;
        [UsedImplicitly]
        [SerializeField] [Tooltip("When actor is above this y position in world space, they must be on top of something, acting suspicious.")]
        private float _suspiciousWorldSpaceYOffset = 0.4f;
        [SerializeField] private SuspicionProfileSet _deadSuspicionProfile;
        [SerializeField] private SuspicionProfileSet _movementSuspicionProfile;
        [SerializeField] private ActorChantAbility _chantAbility;
        [SerializeField] private SuspicionProfileSet _chantingSuspicionProfile;

        /// <summary>
        /// Working set read by IsSuspicious; it is only written in FixedUpdateNetwork on the state
        /// authority.
        /// </summary>
        private readonly RuntimeSuspicionProfileSet _profileSet = new();

        public bool IsSpawned => IsValid;
        public NetworkBehaviourId NetworkBehaviourId => Id;
        public LookTarget LookTarget { get; private set; }
        public Transform Transform => transform;

        public override void Spawned()
        {
            LookTarget = GetComponentInChildren<LookTarget>(); //Using this instead of ItemLookTarget because of prefab hierarchy
        }

        public override void Despawned(Fusion.NetworkRunner runner, bool hasState)
        {
            if (GameManager.HasInstance)
            {
                GameManager.SuspiciousObjects.Remove(this);
            }
        }

        bool ISuspiciousObject.IsSuspicious(SuspicionProfileGroup group, out SuspicionProfile profile)
        {
            profile = _profileSet.GetSuspicionProfile(group);
            // A missing group and a profile with IsSuspicious unchecked both report not
            // suspicious.
            return profile is { IsSuspicious: true };
        }
        
        public override void FixedUpdateNetwork()
        {
            if (!HasStateAuthority)
            {
                return;
            }

            // The early return means item, chant and movement overrides are never applied while
            // the actor is dead.
            if (Actor.LifeStatus.LifeState == LifeState.Dead)
            {
                _profileSet.Load(_deadSuspicionProfile);
                return;
            }

            // Clearing first keeps profiles from the previous tick, including the dead set, from
            // carrying over.
            _profileSet.Clear();

            if (Actor.Inventory?.IsHoldingItem ?? false)
            {
                _profileSet.LoadOverrides(Actor.Inventory.HeldItem.Data.HolderSuspicionProfile);
            }

            if (_chantAbility != null && _chantAbility.IsAbilityActive)
            {
                _profileSet.LoadOverrides(_chantingSuspicionProfile);
            }

            SetMovementSuspicion();
        }

        private void SetMovementSuspicion()
        {
            // Only PlayerActor movement is checked, so other actors never get the movement
            // profile.
            if (Actor is PlayerActor player)
            {
                bool isSuspicious = false;
                // Movement is suspicious only when grounded, at a speed multiplier of at least 1,
                // and with real speed above 0.5. For example, an airborne player or one slowed to
                // a 0.8 multiplier does not count.
                if (GameManager.Settings.SharedGameValues.SprintingIsSuspicious)
                {
                    isSuspicious |= player.KCC.Data.IsGrounded && 
                                    player.MovementSpeedMultiplier >= 1f &&
                                    player.KCC.Data.RealSpeed > 0.5f;
                }

                if (isSuspicious)
                {
                    _profileSet.LoadOverrides(_movementSuspicionProfile);
                }
            }
        }

        public void GetApproachPoint(ActorController actor, out Vector3 position, out float approachDistance)
        {
            position = Transform.position;
            approachDistance = _approachDistance;
        }

        /// <summary>
        /// Divides the distance by the detection range and clamps the result. With the default 10,
        /// a distance of 4 gives 0.4, and anything from 10 up gives 1.
        /// </summary>
        public float GetNormalizedSuspicionDistance(float distance)=>
            Mathf.Clamp01(distance / _maxDetectionDistance);
    }
}
