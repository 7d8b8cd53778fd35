/*
 * Lets an NPC pick one suspicious object to focus on. A few times per second, staggered by network
 * object id, it overlap-tests a box in front of its look origin. It keeps only visible objects
 * that are neither part of the NPC nor already remembered. A current target still in range is
 * replaced only by one with a strictly higher detection priority; otherwise the first suspicious
 * entry is taken, which may be null.
 */
using System.Collections.Generic;
using System.Linq;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.CharacterController.NPC;
using Bralezo.Scripts.Utils.Configuration;
using Bralezo.Scripts.Utils.Extensions;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters.Brain.Suspicion
{
    public class SuspiciousObjectDetector : ActorNetworkComponent<NpcActor>
    {
        [SerializeField] private Transform _lookOrigin;
        [SerializeField] private Vector3 _overlapBoxSize = Vector3.one;
        [SerializeField] [Tooltip("Center offset of the overlap box from the look origin point.")]
        private Vector3 _overlapBoxOffset = Vector3.forward;
        [SerializeField] private LayerMaskVariable _suspiciousObjectsLayerMask;
        [SerializeField] private LayerMaskVariable _sightObstaclesLayerMask;
        [SerializeField] [Tooltip("List of objects already looked at.")]
        private SuspiciousObjectMemory _memory;

        private readonly List<ISuspiciousObject> _targetsInRange = new();
        /// <summary>
        /// Any overlaps beyond 64 colliders in one check are dropped.
        /// </summary>
        private readonly Collider[] _overlapBoxResults = new Collider[64];

        public ISuspiciousObject SuspiciousObject { get; private set; }
        public bool HasTarget => SuspiciousObject.IsValidAndSuspiciousFor(Actor, out _);
        public List<ISuspiciousObject> TargetsInRange => _targetsInRange;


        public override void FixedUpdateNetwork()
        {
            // We distribute the work across network ticks
            int offset = Runner.TickRate / 4;
            if ((Runner.Tick % offset) == (Object.Id.Raw % offset))
            {
                DetectTargets();
            }
        }

        private void DetectTargets()
        {
            Transform origin = _lookOrigin != null ? _lookOrigin : transform;

            // The box size is a full extent, so it is halved for the half-extents argument, and
            // the center offset is applied in the look origin's local space.
            int hitCount = Physics.OverlapBoxNonAlloc(
                origin.TransformPoint(_overlapBoxOffset),
                _overlapBoxSize * .5f,
                _overlapBoxResults,
                origin.rotation,
                _suspiciousObjectsLayerMask.Value);

            // The list is rebuilt each check, so objects that left the box or sight drop out.
            _targetsInRange.Clear();

            for (int i = 0; i < hitCount; i++)
            {
                // The parent search maps any child collider to its owner, so an object with
                // several colliders in the box is added once per collider.
                if (_overlapBoxResults[i]
                    .TryGetComponentInParent(out ISuspiciousObject suspiciousTarget, false) &&
                    !suspiciousTarget.Transform.IsChildOf(Actor.transform) && //Do not register self 
                    !_memory.Contains(suspiciousTarget) &&
                    Actor.FieldOfView.Query(suspiciousTarget.LookTarget, NpcFieldOfView.QueryType.CanSee, true))
                {
                    _targetsInRange.Add(suspiciousTarget);
                }
            }

            //Lastly, let's see if there is someone we care more about
            if (SuspiciousObject.IsValidAndSuspiciousFor(Actor, out SuspicionProfile currentProfile) &&
                _targetsInRange.Contains(SuspiciousObject) /*Make sure this object is still in our sights*/)
            {
                // Picks the first higher-priority entry in list order, not the highest. For
                // example, with current priority 1 and candidates of priority 3 then 5, the target
                // becomes the one with priority 3.
                ISuspiciousObject nextInLine =
                    _targetsInRange.FirstOrDefault(t => t.IsValidAndSuspiciousFor(Actor, out SuspicionProfile profile) &&
                                                        profile.DetectionPriority > currentProfile.DetectionPriority);
                if (nextInLine != null)
                {
                    SuspiciousObject = nextInLine;
                }
            }
            else
            {
                // Also reached when the current target became invalid, stopped being suspicious or
                // left the list. When nothing qualifies, the target becomes null.
                SuspiciousObject = _targetsInRange.Find(t => t.IsValidAndSuspiciousFor(Actor, out _));
            }
        }

        private void OnDrawGizmosSelected()
        {
            if (!Application.isPlaying) return;

            DrawTargetChecks(_lookOrigin.position);
        }

        private void OnDrawGizmos()
        {
            if (HasTarget)
            {
                Gizmos.color = Color.red;
                Gizmos.DrawLine(_lookOrigin.position, SuspiciousObject.LookTarget.PrimaryLookTarget.position);
            }
        }

        private void DrawTargetChecks(Vector3 origin)
        {
            foreach (ISuspiciousObject target in _targetsInRange)
            {
                Vector3 traceDestination = target.Transform.position;
                Gizmos.color = Color.green;
                Gizmos.DrawLine(origin, traceDestination);
                Gizmos.DrawWireSphere(traceDestination, 0.1f);
            }
        }

        /// <summary>
        /// Normalizes against the field of view's sight distance, not the object's own detection
        /// range.
        /// </summary>
        public float GetNormalizedDetectionDistance(ISuspiciousObject target) =>
            Mathf.Clamp01(
                Vector3.Distance(target.Transform.position, _lookOrigin.position) / Actor.FieldOfView.SightDistance);

        /// <summary>
        /// Prefers the current target when it matches, then the first matching entry in range,
        /// otherwise null.
        /// </summary>
        public ISuspiciousObject GetFirstTargetInRange(System.Func<ISuspiciousObject, bool> matcher)
        {
            if (SuspiciousObject.IsValidNetworkObject() && matcher.Invoke(SuspiciousObject))
            {
                return SuspiciousObject;
            }

            return TargetsInRange.FirstOrDefault(t => t.IsValidNetworkObject() && matcher.Invoke(t));
        }

    }
}
