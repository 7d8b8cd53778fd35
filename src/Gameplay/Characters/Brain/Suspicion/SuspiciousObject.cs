/*
 * A suspicious object with one fixed profile for every observer group. It has an editor-set look
 * target and approach distance, and its own detection range for normalizing distance.
 */
using Fusion;
using Bralezo.Scripts.CharacterController;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters.Brain.Suspicion
{
    public class SuspiciousObject : NetworkBehaviour, ISuspiciousObject
    {
        [SerializeField]
        [Tooltip("How close should npcs get when investigating this object?")]
        private float _approachDistance = 1.5f;
        [SerializeField]
        [Tooltip("From what distance could this object be identified as suspicious?")]
        private float _maxDetectionDistance = 10f;

        [SerializeField] private LookTarget _lookTarget;
        [SerializeField] private SuspicionProfile _suspicionProfile;

        public bool IsSpawned => IsValid;
        public NetworkBehaviourId NetworkBehaviourId => Id;
        public LookTarget LookTarget => _lookTarget;
        public Transform Transform => transform;

        public override void Despawned(Fusion.NetworkRunner runner, bool hasState)
        {
            GameManager.SuspiciousObjects.Remove(this);
        }

        public bool IsSuspicious(SuspicionProfileGroup group, out SuspicionProfile profile)
        {
            // The group is ignored. A disabled component reports not suspicious but still hands
            // back its profile through the out parameter.
            profile = _suspicionProfile;
            return isActiveAndEnabled && profile is { IsSuspicious: true };
        }

        public void GetApproachPoint(ActorController actor, out Vector3 position, out float approachDistance)
        {
            position = Transform.position;
            approachDistance = _approachDistance;
        }

        /// <summary>
        /// With the default range of 10, a distance of 5 gives 0.5 and a distance of 15 clamps to
        /// 1.
        /// </summary>
        public float GetNormalizedSuspicionDistance(float distance) =>
            Mathf.Clamp01(distance / _maxDetectionDistance);
    }
}
