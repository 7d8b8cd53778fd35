/*
 * Defines a room volume as the union of its child colliders and registers the room with
 * AudioRoomManager while enabled. Contains tests a world point against those colliders. The
 * collider list is cached lazily and rebuilt whenever children change. Priority settles overlaps,
 * and AcousticProfile supplies the source reverb that portals compare.
 */
using UnityEngine;

namespace Bralezo.Scripts.Audio
{
    [DisallowMultipleComponent]
    public class AudioRoom : MonoBehaviour
    {
        [SerializeField]
        [Tooltip("Scene-view color used to display this room's collider volumes.")]
        private Color _gizmoColor = new Color(0f, 0.75f, 1f, 0.15f);

        [SerializeField]
        [Tooltip("Source reverb applied to sounds produced inside this room.")]
        private AcousticProfile _acousticProfile;

        [SerializeField]
        [Tooltip("Higher priority wins if multiple AudioRooms overlap.")]
        private int _priority;

        private Collider[] _volumes;
        /// <summary>
        /// Lets Contains build the cache itself if it runs before Awake.
        /// </summary>
        private bool _volumesCached;

        public int Priority => _priority;
        public AcousticProfile AcousticProfile => _acousticProfile;

        private void Awake()
        {
            CacheVolumes();
        }

        private void OnEnable()
        {
            AudioRoomManager.Instance?.RegisterRoom(this);
        }

        private void OnDisable()
        {
            AudioRoomManager.Instance?.UnregisterRoom(this);
        }

        public bool Contains(Vector3 worldPosition)
        {
            if (!_volumesCached)
            {
                CacheVolumes();
            }

            foreach (Collider volume in _volumes)
            {
                if (volume == null || !volume.enabled || !volume.gameObject.activeInHierarchy)
                {
                    continue;
                }

                // The cheap bounds test rejects most points before the more costly ClosestPoint
                // query.
                if (!volume.bounds.Contains(worldPosition))
                {
                    continue;
                }

                // ClosestPoint returns the query point itself for a point inside the collider. A
                // squared distance below 1e-6 (about 1 mm) therefore counts as inside.
                if ((volume.ClosestPoint(worldPosition) - worldPosition).sqrMagnitude < 0.000001f)
                {
                    return true;
                }
            }

            return false;
        }

        private void CacheVolumes()
        {
            // Inactive colliders are cached too, so they count as soon as they are enabled. The
            // loop in Contains filters them on each call.
            _volumes = GetComponentsInChildren<Collider>(true);
            _volumesCached = true;
        }

        private void OnTransformChildrenChanged()
        {
            // Rebuilds the list when children are added or removed, so new volumes are picked up.
            CacheVolumes();
        }

        private void OnDrawGizmos()
        {
        }
    }
}
