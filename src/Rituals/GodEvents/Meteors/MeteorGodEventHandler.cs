/*
 * Rains meteors during one configured god event. While the event is Running, OnFixedUpdate counts
 * a timer down by the runner's tick; each time it expires, it draws a new delay and tries to pick
 * a point. The point is random inside a circle around _spawnAreaCenterTransform, rejected if it
 * lies in a padded XZ footprint of an exclusion box, and then snapped down to the ground by a
 * raycast. The chosen point is sent by RPC to all peers, and each peer plays the meteor from its
 * own ObjectPool. Editor gizmos draw the spawn circle and the padded footprints.
 */
using System.Collections.Generic;
using Fusion;
using GodspearP.BasicUtilities;
using Bralezo.Scripts.Gameplay.Rituals.GodEvents;
using Bralezo.Scripts.Utils;
using Bralezo.Scripts.Utils.Configuration;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.Pool;

namespace Bralezo.Scripts.Rituals.GodEvents.Meteors
{
    public partial class MeteorGodEventHandler : BaseGodEventHandler
    {
        [SerializeField, FormerlySerializedAs("_metiorGodEventConfiguration")]
        private GenericGodEventConfiguration _meteorGodEventConfiguration;
        [SerializeField, FormerlySerializedAs("_fallingMetiorPrefab")]
        private FallingMeteor _fallingMeteorPrefab;
        [SerializeField]
        private Transform _spawnAreaCenterTransform;
        [SerializeField]
        private float _radius;
        [SerializeField]
        private Vector2 _minmaxSpawnDelay;
        [SerializeField, Min(1f), Tooltip("Skip this meteor if no allowed position is found within this many attempts.")]
        private int _maxSpawnPositionAttempts = 100;
        [SerializeField, Tooltip("Meteor positions cannot fall inside these boxes' local XZ footprints. Height is ignored; disabled colliders also work as exclusion markers.")]
        private List<BoxCollider> _spawnExclusionBoxes = new List<BoxCollider>();
        [SerializeField]
        private float _exclusionBoxPadding = 0.5f;
        [SerializeField]
        private float _groundRaycastDistance = 100f;
        [SerializeField]
        private LayerMaskVariable _groundLayerMask;

        private float _currentSpawnTime;
        private IObjectPool<FallingMeteor> _meteorPool;

        private void Awake()
        {
            // The pool callbacks create meteors inactive under this object and toggle them on Get
            // and Release. collectionCheck makes a double release throw, and once 20 meteors are
            // idle, further released ones are destroyed.
            _meteorPool = new ObjectPool<FallingMeteor>(
                CreateMeteor,
                GetMeteor,
                ReleaseMeteor,
                DestroyMeteor,
                collectionCheck: true,
                defaultCapacity: 10,
                maxSize: 20
            );
        }

        protected override bool CanInitializeGodEvent(Gods god, GodEventConfiguration eventConfiguration)
        {
            // Only the configuration assigned to this handler is accepted; LoadGodEvent applies
            // the same reference check to the runtime event.
            return eventConfiguration == _meteorGodEventConfiguration;
        }

        protected override bool InitializeGodEvent(RuntimeGodEvent godEvent)
        {
            // No per-event setup is needed; all state lives in the timer and the pool.
            return true;
        }

        protected override bool LoadGodEvent(RuntimeGodEvent godEvent)
        {
            return godEvent.EventConfiguration == _meteorGodEventConfiguration;
        }

        public override void OnFixedUpdate(RuntimeGodEvent godEvent, RuntimeGodEventState state)
        {
            if (state != RuntimeGodEventState.Running)
            {
                return;
            }

            // Each tick subtracts the tick length, so a drawn delay of 2 with 1/60 s ticks fires
            // after about 120 ticks. The next delay is drawn before spawning.
            _currentSpawnTime -= Runner.DeltaTime;
            if (_currentSpawnTime <= 0f)
            {
                _currentSpawnTime = _minmaxSpawnDelay.RandomFloatInBounds();
                SpawnMetior(godEvent);
            }
        }

        public override void OnEnterState(RuntimeGodEvent godEvent, RuntimeGodEventState state)
        {
            if (state != RuntimeGodEventState.Running)
            {
                return;
            }

            // Arming the timer here means the first meteor does not fall on the first tick, which
            // the default of 0 would otherwise cause.
            _currentSpawnTime = _minmaxSpawnDelay.RandomFloatInBounds();
        }

        private void SpawnMetior(RuntimeGodEvent godEvent)
        {
            // When no point is found, this meteor is skipped; the timer was already re-armed, so
            // the next attempt waits a full delay.
            if (!TryPickRandomSpawnpoint(out Vector3 position))
            {
                return;
            }

            RPC_SpawnMeteor(godEvent.God, position);
        }

        public void SpawnDebugMetior(Vector3 position)
        {
            // The debug point is snapped to ground when a hit lies within _groundRaycastDistance
            // below it, and is otherwise used as given; the god is always GoldenFreye.
            if (Physics.Raycast(position, Vector3.down, out RaycastHit hit, _groundRaycastDistance, _groundLayerMask.Value))
            {
                position = hit.point;
            }

            RPC_SpawnMeteor(Gods.GoldenFreye, position);
        }

        /// <summary>
        /// Declared so that only the state authority sends it and every peer, the sender included,
        /// runs it; only the god and the point are sent.
        /// </summary>
        [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
        private void RPC_SpawnMeteor(Gods god, Vector3 position)
        {
            // Every peer drops its own pooled meteor at the spot; it goes back to the pool once it
            // has fallen.
            FallingMeteor meteor = _meteorPool.Get();
            meteor.transform.position = position;
            meteor.FallDown(god, () => _meteorPool.Release(meteor));
        }

        private bool TryPickRandomSpawnpoint(out Vector3 spawnPosition)
        {
            spawnPosition = default;
            if (_spawnAreaCenterTransform == null)
            {
                return false;
            }

            // Mathf.Max guarantees at least one attempt even if the field is set below 1 from
            // code, since Min only applies in the inspector.
            for (int attempt = 0; attempt < Mathf.Max(1, _maxSpawnPositionAttempts); attempt++)
            {
                // Scaling insideUnitCircle by _radius gives a point inside the disc, which is laid
                // on the XZ plane at the center's height.
                Vector2 random = Random.insideUnitCircle * _radius;
                Vector3 candidate = _spawnAreaCenterTransform.position + new Vector3(random.x, 0, random.y);

                if (IsSpawnPositionExcluded(candidate))
                {
                    continue;
                }

                spawnPosition = candidate;
                // The ray starts at the center's height, so ground above it is not found. On a
                // miss, the point stays at the center's height and still counts as found.
                if (Physics.Raycast(candidate, Vector3.down, out RaycastHit hit, _groundRaycastDistance, _groundLayerMask.Value))
                {
                    spawnPosition = hit.point;
                }

                return true;
            }

            return false;
        }

        private bool IsSpawnPositionExcluded(Vector3 position)
        {
            foreach (BoxCollider box in _spawnExclusionBoxes)
            {
                if (box == null)
                {
                    continue;
                }

                // Working in the box's local space accounts for its rotation and scale, and the
                // padding is in local units too. Example: a size of (4,2,6) with padding 0.5 gives
                // limits of 2.5 on x and 3.5 on z, so local (2.3, 9, 3.6) is not excluded because
                // z exceeds 3.5.
                Vector3 localPosition = box.transform.InverseTransformPoint(position) - box.center;
                Vector3 halfSize = box.size * 0.5f;

                if (Mathf.Abs(localPosition.x) <= halfSize.x + _exclusionBoxPadding &&
                    Mathf.Abs(localPosition.z) <= halfSize.z + _exclusionBoxPadding)
                {
                    return true;
                }
            }

            return false;
        }

        private FallingMeteor CreateMeteor()
        {
            FallingMeteor meteor = Instantiate(_fallingMeteorPrefab, transform);
            meteor.gameObject.SetActive(false);
            return meteor;
        }

        private void GetMeteor(FallingMeteor meteor)
        {
            meteor.gameObject.SetActive(true);
        }

        private void ReleaseMeteor(FallingMeteor meteor)
        {
            meteor.gameObject.SetActive(false);
        }

        private void DestroyMeteor(FallingMeteor meteor)
        {
            if (meteor != null)
            {
                Destroy(meteor.gameObject);
            }
        }

        private void OnDrawGizmosSelected()
        {
            // Without a center, the footprints are drawn at height 0 and no circle is drawn.
            if (_spawnAreaCenterTransform == null)
            {
                DrawExclusionBoxesOnPlane(Vector3.zero);
                return;
            }

            Vector3 center = _spawnAreaCenterTransform.position;
            DrawExclusionBoxesOnPlane(center);

            float radius = Mathf.Max(0f, _radius);
            if (radius > 0f)
            {
                Gizmos.color = new Color(1f, 0.5f, 0f, 1f);
                DrawCircle(center, radius);
            }
        }

        private void DrawExclusionBoxesOnPlane(Vector3 planeCenter)
        {
            Color previousColor = Gizmos.color;
            Gizmos.color = Color.red;

            foreach (BoxCollider box in _spawnExclusionBoxes)
            {
                if (box == null)
                {
                    continue;
                }

                DrawBoxFootprint(box, planeCenter.y, _exclusionBoxPadding);
            }

            Gizmos.color = previousColor;
        }

        private void DrawBoxFootprint(BoxCollider box, float planeY, float padding)
        {
            // Corners are padded in local units just as in IsSpawnPositionExcluded, then flattened
            // onto planeY so that every footprint shows at the spawn height.
            Vector3 localCenter = box.center;
            Vector3 halfSize = box.size * 0.5f;

            halfSize.x += padding;
            halfSize.z += padding;

            Vector3[] localCorners =
            {
                localCenter + new Vector3(-halfSize.x, 0f, -halfSize.z),
                localCenter + new Vector3(-halfSize.x, 0f, halfSize.z),
                localCenter + new Vector3(halfSize.x, 0f, halfSize.z),
                localCenter + new Vector3(halfSize.x, 0f, -halfSize.z)
            };

            Vector3[] worldCorners =
            {
                ProjectToPlane(box.transform.TransformPoint(localCorners[0]), planeY),
                ProjectToPlane(box.transform.TransformPoint(localCorners[1]), planeY),
                ProjectToPlane(box.transform.TransformPoint(localCorners[2]), planeY),
                ProjectToPlane(box.transform.TransformPoint(localCorners[3]), planeY)
            };

            for (int i = 0; i < worldCorners.Length; i++)
            {
                // The modulo joins the last corner back to the first, closing the rectangle.
                Gizmos.DrawLine(worldCorners[i], worldCorners[(i + 1) % worldCorners.Length]);
            }
        }

        private static Vector3 ProjectToPlane(Vector3 position, float planeY)
        {
            position.y = planeY;
            return position;
        }

        private void DrawCircle(Vector3 center, float radius)
        {
            const int segments = 48;

            Vector3 previousPoint = center + new Vector3(radius, 0f, 0f);
            // Ending at i = 48, which is a full turn, brings the last segment back to the start
            // point and closes the circle.
            for (int i = 1; i <= segments; i++)
            {
                float angle = (float)i / segments * Mathf.PI * 2f;
                Vector3 point = center + new Vector3(Mathf.Cos(angle) * radius, 0f, Mathf.Sin(angle) * radius);
                Gizmos.DrawLine(previousPoint, point);
                previousPoint = point;
            }
        }
    }
}
