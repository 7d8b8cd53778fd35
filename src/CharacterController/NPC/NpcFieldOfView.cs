/*
 * Answers whether an NPC can see or reach a point, a transform or a LookTarget. A query fails if
 * the target is out of range or, when required, outside the view cone. Otherwise one raycast
 * toward it collects obstacles on the layer mask for that query type. The hits are sorted by
 * distance, and the NPC's own colliders and triggers are ignored. A non-target hit in front blocks
 * the query. The LookTarget overload tries each of its transforms in turn and requires actually
 * hitting that LookTarget's collider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bralezo.Scripts.CharacterController.Locomotion;
using Bralezo.Scripts.Gameplay.Characters;
using Bralezo.Scripts.Utils.Configuration;
using Bralezo.Scripts.Utils.Extensions;
using UnityEngine;

namespace Bralezo.Scripts.CharacterController.NPC
{
    public class NpcFieldOfView : ActorComponent<NpcActor>
    {
        public enum FieldOfViewMode
        {
            Normal,
            Focused
        }

        public enum QueryType
        {
            CanSee,
            CanReach
        }

        [SerializeField] private Transform _lookOrigin;
        [SerializeField] private float _sightDistance = 10f;
        [SerializeField] private float _normalFieldOfViewAngle = 140f;
        [SerializeField] private float _focusedFieldOfViewAngle = 60f;

        [SerializeField] private LayerMaskVariable _sightObstaclesLayerMask;
        [SerializeField] private LayerMaskVariable _reachObstaclesLayerMask;

        /// <summary>
        /// Reused by every query to avoid allocations. RaycastNonAlloc fills at most 64 entries, so
        /// further hits are not considered.
        /// </summary>
        private readonly RaycastHit[] _hits = new RaycastHit[64];

        private static readonly IComparer<RaycastHit> HitDistanceComparer =
            Comparer<RaycastHit>.Create((a, b) => a.distance.CompareTo(b.distance));


        public float SightDistance => _sightDistance;

        /// <summary>
        /// A full cone angle, halved when compared: 140 allows up to 70° off the look direction.
        /// </summary>
        private float FieldOfViewAngle { get; set; }

        private Collider[] _actorColliders;
        private LookTarget _currentLookTarget;

        protected override void OnAwake()
        {
            _actorColliders = Actor.GetComponentsInChildren<Collider>();
            FieldOfViewAngle = _normalFieldOfViewAngle;
        }

        public bool Query(LookTarget target, QueryType queryType = QueryType.CanSee, bool requireInFieldOfView = true)
        {
            // Read by IsCurrentLookTargetCollider during the inner queries, so it must be set
            // before them.
            _currentLookTarget = target;

            foreach (var transform in target.Targets)
            {
                // Destroyed or missing transforms are skipped instead of queried.
                if (transform.IsValidUnityObject() &&
                    Query(transform, queryType, requireInFieldOfView, IsCurrentLookTargetCollider, true))
                {
                    return true;
                }
            }

            return false;
        }

        private bool IsCurrentLookTargetCollider(Collider hitCollider)
        {
            // A collider counts when the nearest LookTarget above it in the hierarchy is the one
            // being queried.
            return hitCollider.GetComponentInParent<LookTarget>() == _currentLookTarget;
        }

        public bool Query(Transform targetPoint, QueryType queryType = QueryType.CanSee,
            bool requireInFieldOfView = true, Func<Collider, bool> isTargetCollider = null,
            bool targetHitRequired = false)
        {
            return Query(targetPoint.position, queryType, requireInFieldOfView, isTargetCollider, targetHitRequired);
        }

        public bool Query(Vector3 targetPoint, QueryType queryType = QueryType.CanSee, bool requireInFieldOfView = true,
            Func<Collider, bool> isTargetCollider = null, bool targetHitRequired = false)
        {
            var sightVector = targetPoint - _lookOrigin.position;
            var distance = sightVector.magnitude;

            if (distance > _sightDistance)
            {
                return false;
            }

            var direction = sightVector / distance;
            var angle = Vector3.Angle(_lookOrigin.forward, direction);

            // Example: a target 35° off forward is rejected in Focused mode (60°, half is 30°) but
            // accepted in Normal mode (140°, half is 70°).
            if (requireInFieldOfView && angle > FieldOfViewAngle * 0.5f)
            {
                return false;
            }

            var ray = new Ray(_lookOrigin.position, direction);
            var layerMask = queryType == QueryType.CanSee
                ? _sightObstaclesLayerMask.Value
                : _reachObstaclesLayerMask.Value;
            // The ray length is the distance to the target, so anything beyond the target cannot
            // block it.
            var hitCount = Physics.RaycastNonAlloc(ray, _hits, distance, layerMask, QueryTriggerInteraction.Ignore);
            // RaycastNonAlloc returns hits in no guaranteed order, so they are sorted nearest
            // first before the loop.
            Array.Sort(_hits, 0, hitCount, HitDistanceComparer);

            var hitSomething = false;
            var closestDistance = float.MaxValue;

            for (var i = 0; i < hitCount; i++)
            {
                var hit = _hits[i];

                // Once a target hit is recorded, any later hit that lies farther away is skipped,
                // so obstacles behind the target do not block it.
                if (_actorColliders.Contains(hit.collider) || IsSeeThrough(hit.collider) || hit.distance > closestDistance)
                {
                    continue;
                }

                // The hits are sorted by distance, so a non-target hit here lies before any target.
                if (isTargetCollider is not null && isTargetCollider.Invoke(hit.collider))
                {
                    // If the hit is a target collider, we can just set a flag to true and continue to the next hit.
                    if (hit.distance < closestDistance)
                    {
                        hitSomething = true;
                        closestDistance = hit.distance;
                    }
                }
                else
                {
                    // Otherwise we hit something non-target before the target, so we can just return false.
                    return false;
                }
            }

            if (hitSomething)
            {
                return true;
            }

            // With no qualifying hit, a plain point query succeeds because the line is clear. The
            // LookTarget path requires a hit, so a target without a collider on the layer mask is
            // never seen.
            return !targetHitRequired;
        }

        private bool IsSeeThrough(Collider candidate)
        {
            // Trigger colliders never block sight or reach.
            return candidate.isTrigger;
        }

        public void SetMode(FieldOfViewMode mode)
        {
            // Any mode other than Focused selects the normal angle.
            FieldOfViewAngle = mode == FieldOfViewMode.Focused ? _focusedFieldOfViewAngle : _normalFieldOfViewAngle;
        }
    }
}
