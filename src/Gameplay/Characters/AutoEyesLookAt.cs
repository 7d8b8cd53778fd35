/*
 * Turns a set of eye transforms every LateUpdate toward one of three aims: an override transform,
 * the nearest detected target, or a random idle glance. DetectTargets places a box, sphere or
 * capsule overlap at an offset from the look origin. It turns the colliders it finds into
 * transforms in _targetsInRange, and UpdateEyes reads that list later in the same frame. All
 * turning goes through RotateEyeTowards, which limits how far an eye turns per frame. The
 * selection gizmo draws the same volume the query uses.
 */
using System.Collections.Generic;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.Utils.Extensions;
using UnityEngine;
using UnityEngine.Serialization;

namespace Bralezo.Scripts.Gameplay.Characters
{
    public class AutoEyesLookAt : MonoBehaviour
    {
        /// <summary>
        /// Chooses which Physics overlap query DetectTargets runs; all three take their dimensions
        /// from _overlapBoxSize.
        /// </summary>
        private enum OverlapShape
        {
            Box,
            Sphere,
            Capsule,
        }

        [SerializeField]
        private List<Transform> _eyes = new List<Transform>();
        
        [SerializeField]
        private float _eyeRotationSpeed = 180.0f;
        
        /// <summary>
        /// RotateEyeTowards falls back to Vector3.forward when this vector has zero length.
        /// </summary>
        [SerializeField]
        [Tooltip("The local axis that points forward from each eye.")]
        private Vector3 _eyeForwardAxis = Vector3.forward;

        [Header("Idle Look")]
        [SerializeField]
        [Min(0.0f)]
        [Tooltip("Maximum horizontal and vertical angle from forward while no player is in range.")]
        private float _idleLookAngle = 25.0f;
        [SerializeField]
        [Min(0.0f)]
        [Tooltip("Rotation speed while looking around without a player target.")]
        private float _idleLookRotationSpeed = 35.0f;
        /// <summary>
        /// The order of x and y does not matter, because SetNextIdleLookDirection takes the min and
        /// max of the two.
        /// </summary>
        [SerializeField]
        [Tooltip("Minimum and maximum time to hold an idle look direction.")]
        private Vector2 _idleLookChangeInterval = new Vector2(1.5f, 3.5f);

        [SerializeField]
        [Tooltip("If true, eyes will each look at the nearest target independently from other eyes. Only for eeriness on things that don't act human.")]
        private bool _allowDifferentTargetsPerEye;
        
        [FormerlySerializedAs("_distanceCheckPosition")]
        [SerializeField]
        [Tooltip("The position from which to check the distance to targets.")]
        private Transform _lookOrigin;
        
        /// <summary>
        /// Holds full extents, not half extents: the box query halves it, and the sphere and
        /// capsule derive their radius from it.
        /// </summary>
        [FormerlySerializedAs("_cubeCastSize")]
        [SerializeField]
        private Vector3 _overlapBoxSize = Vector3.one;
        
        [FormerlySerializedAs("_cubeCastOrigin")]
        [SerializeField]
        [Tooltip("Center offset of the overlap box from the look origin point.")]
        private Vector3 _overlapBoxOffset = Vector3.forward;
        
        [SerializeField]
        [Tooltip("Box preserves the existing overlap volume. Sphere uses the largest dimension as its diameter. Capsule is a vertical cylinder-like volume with rounded ends.")]
        private OverlapShape _overlapShape = OverlapShape.Box;
        
        /// <summary>
        /// Defaults to every layer; all three queries ignore trigger colliders regardless of this
        /// mask.
        /// </summary>
        [SerializeField]
        private LayerMask _castLayerMask = ~0;

        [Space]
        [SerializeField]
        [Tooltip("Targets that should never be looked at (usually self).")]
        private List<LookTarget> _excludeTargets = new List<LookTarget>();

        /// <summary>
        /// While set, detection and idle looking are skipped, and every eye turns toward this
        /// transform at the normal speed.
        /// </summary>
        public Transform LookAtOverride { get; set; }

        /// <summary>
        /// DetectTargets rebuilds this each frame, and it never holds the same transform twice.
        /// </summary>
        private readonly List<Transform> _targetsInRange = new List<Transform>();
        
        /// <summary>
        /// Shared buffer for the NonAlloc queries, so at most 10 colliders are considered per
        /// frame.
        /// </summary>
        private readonly Collider[] _overlapBoxResults = new Collider[10];
        private Vector3 _idleLookDirection;
        /// <summary>
        /// Starts at 0, so the first idle frame picks a direction at once.
        /// </summary>
        private float _nextIdleLookChangeTime;

        private void LateUpdate()
        {
            if (LookAtOverride != null)
            {
                foreach (var eye in _eyes)
                {
                    if (eye == null) continue;
                    RotateEyeTowards(eye, LookAtOverride.position - eye.position, _eyeRotationSpeed);
                }
                
                return;
            }
            
            // Get the position of all characters in front of the eyes
            DetectTargets();
            
            // Make the eyes look at any nearby characters, otherwise look around idly
            UpdateEyes();
        }

        private void DetectTargets()
        {
            var origin = _lookOrigin != null ? _lookOrigin : transform;
            var overlapCenter = origin.TransformPoint(_overlapBoxOffset);
            int count;
            switch (_overlapShape)
            {
                case OverlapShape.Sphere:
                    // The sphere's diameter is the largest size component, so a size of (1, 2, 4)
                    // gives a radius of 2.
                    var radius = Mathf.Max(_overlapBoxSize.x, _overlapBoxSize.y, _overlapBoxSize.z) * 0.5f;
                    count = Physics.OverlapSphereNonAlloc(overlapCenter, radius, _overlapBoxResults,
                        _castLayerMask, QueryTriggerInteraction.Ignore);
                    break;
                case OverlapShape.Capsule:
                    // With a size of (1, 3, 1), the radius is 0.5 and the half-height is 1.5 - 0.5
                    // = 1, so the end centres sit 1 unit either side along origin.up and the total
                    // height stays 3.
                    var capsuleRadius = Mathf.Max(_overlapBoxSize.x, _overlapBoxSize.z) * 0.5f;
                    var halfHeight = Mathf.Max(0.0f, _overlapBoxSize.y * 0.5f - capsuleRadius);
                    var capsuleAxis = origin.up * halfHeight;
                    count = Physics.OverlapCapsuleNonAlloc(overlapCenter - capsuleAxis, overlapCenter + capsuleAxis,
                        capsuleRadius, _overlapBoxResults, _castLayerMask, QueryTriggerInteraction.Ignore);
                    break;
                default:
                    // The box takes the origin's rotation and half extents, so a size of (2, 2, 2)
                    // reaches 1 unit on each side of the centre.
                    count = Physics.OverlapBoxNonAlloc(overlapCenter, _overlapBoxSize * 0.5f, _overlapBoxResults,
                        origin.rotation, _castLayerMask, QueryTriggerInteraction.Ignore);
                    break;
            }

            _targetsInRange.Clear();
            
            // Loop through each overlap and check for look targets
            for (int i = 0; i < count; i++)
            {
                var candidate = _overlapBoxResults[i];
                // A collider that belongs to a LookTarget adds that component's target transforms
                // instead of its own transform; an excluded LookTarget adds nothing.
                if (TryGetLookTarget(candidate, out LookTarget lookTarget))
                {
                    if (_excludeTargets.Contains(lookTarget))
                    {
                        continue;
                    }
                    
                    foreach (var target in lookTarget.Targets)
                    {
                        // Null or inactive targets are skipped, and Contains prevents duplicates
                        // when several colliders share one LookTarget.
                        if (target != null && target.gameObject.activeInHierarchy && !_targetsInRange.Contains(target))
                        {
                            _targetsInRange.Add(target);
                        }
                    }
                    
                    continue;
                }
                
                // Any other collider inside the mask counts as a target through its own transform.
                if (!_targetsInRange.Contains(candidate.transform))
                {
                    _targetsInRange.Add(candidate.transform);
                }
            }
        }

        private static bool TryGetLookTarget(Collider candidate, out LookTarget lookTarget)
        {
            // A PlayerActor found above the collider takes precedence: only a LookTarget on that
            // same object is accepted, and without one this returns false, so the collider itself
            // becomes the target.
            if (candidate.TryGetComponentInParent(out PlayerActor character, false))
            {
                lookTarget = character.GetComponent<LookTarget>();
                return lookTarget != null;
            }

            // Without a PlayerActor, the search goes up the parents first and then down the
            // children.
            return candidate.TryGetComponentInParent(out lookTarget, false) ||
                   candidate.TryGetComponentInChildren(out lookTarget, false);
        }
        
        private void UpdateEyes()
        {
            if (_targetsInRange.Count == 0)
            {
                UpdateIdleEyes();
                return;
            }
            
            // In per-eye mode, distance is measured from each eye, so two eyes can settle on
            // different targets.
            if (_allowDifferentTargetsPerEye)
            {
                foreach (var eye in _eyes)
                {
                    if (eye == null) continue;
                    var targetPosition = GetClosestLookAtTargetPosition(eye);
                    RotateEyeTowards(eye, targetPosition - eye.position, _eyeRotationSpeed);
                }
                
                return;
            }
            
            // In shared mode, the nearest target is measured once from the look origin, so all
            // eyes converge on the same point.
            var origin = _lookOrigin != null ? _lookOrigin : transform;
            var nearestTargetPosition = GetClosestLookAtTargetPosition(origin);
            foreach (var eye in _eyes)
            {
                if (eye == null) continue;
                RotateEyeTowards(eye, nearestTargetPosition - eye.position, _eyeRotationSpeed);
            }
        }

        private void UpdateIdleEyes()
        {
            if (Time.time >= _nextIdleLookChangeTime)
            {
                SetNextIdleLookDirection();
            }

            foreach (var eye in _eyes)
            {
                // The idle direction is a world-space vector fixed when it is chosen, so it does
                // not follow the origin if the origin turns afterwards.
                RotateEyeTowards(eye, _idleLookDirection, _idleLookRotationSpeed);
            }
        }

        private void SetNextIdleLookDirection()
        {
            var origin = _lookOrigin != null ? _lookOrigin : transform;
            
            // Keep idle glances inside a look cone around the eyes' forward direction.
            var horizontalAngle = Random.Range(-_idleLookAngle, _idleLookAngle);
            var verticalAngle = Random.Range(-_idleLookAngle, _idleLookAngle);
            // Euler x is pitch and y is yaw, so each is limited separately to ±_idleLookAngle;
            // with 25, a glance stays within 25 degrees up or down and 25 left or right of the
            // origin's forward.
            var idleRotation = Quaternion.Euler(verticalAngle, horizontalAngle, 0.0f);
            
            _idleLookDirection = origin.rotation * idleRotation * Vector3.forward;

            var minInterval = Mathf.Min(_idleLookChangeInterval.x, _idleLookChangeInterval.y);
            var maxInterval = Mathf.Max(_idleLookChangeInterval.x, _idleLookChangeInterval.y);
            // With the default interval of (1.5, 3.5), each glance is held for between 1.5 and 3.5
            // seconds.
            _nextIdleLookChangeTime = Time.time + Random.Range(minInterval, maxInterval);
        }
        
        private void RotateEyeTowards(Transform eye, Vector3 direction, float rotationSpeed)
        {
            // Zero-length directions are ignored, such as an eye sitting exactly on its target,
            // because LookRotation needs a non-zero vector.
            if (eye == null || direction.sqrMagnitude < Mathf.Epsilon)
            {
                return;
            }

            var forwardAxis = _eyeForwardAxis.sqrMagnitude > Mathf.Epsilon ? _eyeForwardAxis.normalized : Vector3.forward;
            // The right-hand factor turns the eye's configured axis onto +Z, then LookRotation
            // turns +Z onto the direction; with an axis of (0, 1, 0), the eye's local up ends up
            // aimed at the target.
            var targetRotation = Quaternion.LookRotation(direction.normalized) * Quaternion.FromToRotation(forwardAxis, Vector3.forward);

            // The step is capped at speed times frame time, in degrees: 180 at 60 fps gives 3
            // degrees per frame.
            eye.rotation = Quaternion.RotateTowards(eye.rotation, targetRotation, rotationSpeed * Time.deltaTime);
        }

        private Vector3 GetClosestLookAtTargetPosition(Transform point)
        {
            if (_targetsInRange.Count == 0)
            {
                // With no targets, the fallback is a point one unit in front of the look origin.
                return (_lookOrigin != null ? _lookOrigin : transform).TransformPoint(Vector3.forward);
            }

            Transform nearestTarget = null;
            var nearestDistance = float.MaxValue;
            foreach (var target in _targetsInRange)
            {
                // Squared distances rank the targets the same way as real distances while avoiding
                // a square root.
                var distance = (target.position - point.position).sqrMagnitude;
                if (distance < nearestDistance)
                {
                    nearestDistance = distance;
                    nearestTarget = target;
                }
            }

            return nearestTarget.position;
        }

        private void OnDrawGizmosSelected()
        {
            // The colour is saved and restored below so that other gizmo drawing is unaffected.
            var previousColor = Gizmos.color;

            Gizmos.color = Color.paleGreen;
            var origin = _lookOrigin != null ? _lookOrigin : transform;
            var center = origin.TransformPoint(_overlapBoxOffset);
            switch (_overlapShape)
            {
                case OverlapShape.Sphere:
                    Gizmos.DrawWireSphere(center, Mathf.Max(_overlapBoxSize.x, _overlapBoxSize.y, _overlapBoxSize.z) * 0.5f);
                    break;
                case OverlapShape.Capsule:
                    DrawCapsuleGizmo(origin, center);
                    break;
                default:
                    // Scaling the gizmo matrix by the size lets a unit cube draw the oriented box;
                    // the matrix is reset afterwards so later gizmos are not transformed.
                    Gizmos.matrix = Matrix4x4.TRS(center, origin.rotation, _overlapBoxSize);
                    Gizmos.DrawWireCube(Vector3.zero, Vector3.one);
                    break;
            }
            
            Gizmos.matrix = Matrix4x4.identity;

            Gizmos.color = previousColor;
        }

        private void DrawCapsuleGizmo(Transform origin, Vector3 center)
        {
            // Uses the same radius and half-height maths as the capsule query; the four lines join
            // the end spheres along the origin's right and forward axes.
            var radius = Mathf.Max(_overlapBoxSize.x, _overlapBoxSize.z) * 0.5f;
            var halfHeight = Mathf.Max(0.0f, _overlapBoxSize.y * 0.5f - radius);
            var capsuleAxis = origin.up * halfHeight;
            var topCenter = center + capsuleAxis;
            var bottomCenter = center - capsuleAxis;

            Gizmos.DrawWireSphere(topCenter, radius);
            Gizmos.DrawWireSphere(bottomCenter, radius);
            Gizmos.DrawLine(topCenter + origin.right * radius, bottomCenter + origin.right * radius);
            Gizmos.DrawLine(topCenter - origin.right * radius, bottomCenter - origin.right * radius);
            Gizmos.DrawLine(topCenter + origin.forward * radius, bottomCenter + origin.forward * radius);
            Gizmos.DrawLine(topCenter - origin.forward * radius, bottomCenter - origin.forward * radius);
        }
    }
}
