/*
 * Finds which detectable object the actor is looking at and shares that choice over the network.
 * On the input authority, LateUpdate casts a ray each frame from the look origin, picks a target
 * among the hits, and raises ObjectDetectedRender only when the pick changes. WriteInput copies
 * the pick's network id and hit point into the input struct being built. ReadInput runs on a state
 * authority that lacks input authority and resolves that id back into a local object, so that side
 * mirrors the client's choice instead of casting its own ray.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fusion;
using Bralezo.Scripts.CharacterController.Detectables;
using Bralezo.Scripts.Utils.Configuration;
using Bralezo.Scripts.Utils.Extensions;
using UnityEngine;

namespace Bralezo.Scripts.CharacterController
{
    [DefaultExecutionOrder(-7)]
    public class ActorLookDetector : ActorNetworkComponent<ActorController>, IActorNetworkInputWriter, IActorNetworkInputReader
    {
        [SerializeField] private Transform _raycastSender;
        [SerializeField] private float _raycastDistance = 10f;
        [SerializeField] private LayerMaskVariable _detectionLayersMask;
        [SerializeField] private bool _drawDebugGizmos = true;

        /// <summary>
        /// Buffer reused by every raycast. RaycastNonAlloc fills at most 64 hits and drops any
        /// beyond that.
        /// </summary>
        private readonly RaycastHit[] _hits = new RaycastHit[64];

        private static readonly IComparer<RaycastHit> HitDistanceComparer =
            Comparer<RaycastHit>.Create((a, b) => a.distance.CompareTo(b.distance));
        
        private IDetectableObject _lastRendered;
        
        private IDetectableObject _detectedObject;
        public IDetectableObject DetectedObject
            => _detectedObject;
        
        private GameObject _raycastObject;
        public GameObject RaycastObject
            => _raycastObject;
        
        private Vector3 _raycastPoint;
        public Vector3 RaycastPoint
            => _raycastPoint;
        
        private Vector3 _raycastHitNormal;
        public Vector3 RaycastHitNormal
            => _raycastHitNormal;
        
        public event Action<bool, IDetectableObject> ObjectDetectedRender;

        /// <summary>
        /// Colliders in the actor's own hierarchy, gathered once in OnAwake; DetectObjects skips
        /// them so the ray passes through the actor's own body.
        /// </summary>
        private Collider[] _actorColliders;

        public Transform LookOrigin
            => _raycastSender;


        protected override void OnAwake()
        {
            _actorColliders = Actor.GetComponentsInChildren<Collider>();
        }

        public void WriteInput(ref ActorNetworkInput input)
        {
            if (!HasInputAuthority)
                return;
            
            // A missing pick is sent as NetworkBehaviourId.None, and the point is sent in either
            // case.
            input.DetectedObject = DetectedObject?.NetworkBehaviourId ?? NetworkBehaviourId.None;
            input.DetectionPoint = _raycastPoint;
        }

        public void ReadInput(ActorNetworkInput current, ActorNetworkInput previous)
        {
            // Only a state authority that is not also the input authority adopts the received
            // pick; the input authority keeps its own raycast result.
            if (HasInputAuthority || !HasStateAuthority)
                return;

            _raycastPoint = current.DetectionPoint;
            
            if (Runner.TryFindBehaviour<NetworkBehaviour>(current.DetectedObject, out var networkBehaviour))
            {
                _detectedObject = networkBehaviour.GetComponent<IDetectableObject>();
                // Here _raycastObject becomes the detectable's GameObject, while the input
                // authority stores the collider's GameObject, so the two sides differ when the
                // collider sits on a child.
                _raycastObject = _detectedObject?.GameObject;
            }
            else
            {
                _detectedObject = null;
            }
        }

        private void LateUpdate()
        {
            if (!HasInputAuthority)
                return;

            DetectObjects();
            
            // This is a reference comparison, so the event fires once per change, including a
            // change to null, where its first argument is false.
            if (_lastRendered != DetectedObject)
            {
                _lastRendered = DetectedObject;
                ObjectDetectedRender?.Invoke(DetectedObject != null, DetectedObject);
            }
        }

        private void DetectObjects()
        {
            // The pick is cleared first, so an unspawned actor or a ray with no valid hit ends
            // with no detected object.
            _detectedObject = null;

            if (!Actor.IsSpawned)
                return;

            // Hits come back unsorted, so they are sorted by distance before the loop tracks
            // nearest distances.
            var hitCount = Physics.RaycastNonAlloc
            (
                new Ray(_raycastSender.position, _raycastSender.forward),
                _hits,
                _raycastDistance,
                _detectionLayersMask.Value,
                QueryTriggerInteraction.Collide
            );

            // Only the first hitCount slots are sorted; the rest of the buffer still holds hits
            // from earlier casts.
            Array.Sort(_hits, 0, hitCount, HitDistanceComparer);

            // An obstacle is a hit that is neither a usable detectable nor a trigger. Because the
            // hits are in ascending order, once one is found every later hit is skipped.
            float nearestObstacleDistance = float.MaxValue;
            float nearestDetectableDistance = float.MaxValue;
            
            for (var i = 0; i < hitCount; i++)
            {
                var hit = _hits[i];
                
                // Objects too far; ignore
                if (hit.distance >= nearestObstacleDistance)
                    continue;
                
                // Ignore ignored colliders (self, etc).
                if (_actorColliders.Contains(hit.collider))
                    continue;

                var detectableObject = hit.collider.GetComponentInParent<IDetectableObject>();

                // Hits that fail validation or refuse this actor still count: a solid one blocks
                // everything behind it, while a trigger lets the ray continue.
                if (!detectableObject.IsValidNetworkObject() || !detectableObject.CanBeDetectedBy(Actor))
                {
                    if (!IsSeeThrough(hit.collider))
                        nearestObstacleDistance = hit.distance;
                    continue;
                }
                
                // Prefer nearer objects, or farther ones with a higher priority than the current one
                if (hit.distance >= nearestDetectableDistance && !HasHigherPriorityThan(detectableObject, _detectedObject))
                    continue;

                // Hits are in ascending order, so any detectable after the first is at least as
                // far away and takes over only through a higher DetectionPriority. Example: A at 2
                // m with priority 1 and B at 4 m with priority 3 gives B; a wall at 3 m would
                // block B and keep A.
                nearestDetectableDistance = hit.distance;
                _detectedObject = detectableObject;
                _raycastObject = hit.collider.gameObject;
                _raycastPoint = hit.point;
                _raycastHitNormal = hit.normal;
            }

            // With no pick, the hit object and normal are cleared, but _raycastPoint keeps its
            // last value.
            if (_detectedObject == null)
            {
                _raycastObject = null;
                _detectedObject = null;
                _raycastHitNormal = Vector3.zero;
            }
        }

        /// <summary>
        /// A null candidate never wins and any candidate beats a null current pick. On equal
        /// priority the current pick, which is nearer, stays.
        /// </summary>
        private bool HasHigherPriorityThan(IDetectableObject detectedObject, IDetectableObject other)
        {
            if (detectedObject == null)
                return false;
            
            if (other == null)
                return true;

            return detectedObject.DetectionPriority > other.DetectionPriority;
        }

        /// <summary>
        /// Triggers count as see-through, because QueryTriggerInteraction.Collide makes the raycast
        /// return them as hits.
        /// </summary>
        private bool IsSeeThrough(Collider candidate)
        {
            return candidate.isTrigger;
        }
    }
}
