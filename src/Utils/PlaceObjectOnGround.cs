/*
 * Snaps the object onto the ground, by default in Awake. It casts a ray straight down from a point
 * above the object against a configurable layer mask, then places the object a set height above
 * the hit point.
 */
using Bralezo.Scripts.Utils.Configuration;
using UnityEngine;

namespace Bralezo.Scripts.Utils
{
    /// <summary>
    /// Places this object on the ground when its game object is awake by default.
    /// </summary>
    public class PlaceObjectOnGround : MonoBehaviour
    {
        [SerializeField]
        bool _triggerInAwake = true;
        [SerializeField, Tooltip("Vertical distance above the spawn point where the ground check starts.")]
        float _groundCheckStartOffset;
        [SerializeField]
        LayerMaskVariable _groundMask;
        [SerializeField]
        float _maxGroundCheckDistance;
        [SerializeField, Tooltip("Vertical offset above the hit surface where the object spawns.")]
        float _spawnHeightOffset;

        void Awake()
        {
            if (_triggerInAwake)
                PlaceOnGround();
        }

        public void PlaceOnGround()
        {
            transform.position = GetPositionOnGround();
        }

        public Vector3 GetPositionOnGround()
        {
            Vector3 fallbackPosition = transform.position + Vector3.up * _groundCheckStartOffset;

            // Starting above the object lets the ray find ground even when the object sits
            // slightly below the surface. With offset 1 and max distance 5, surfaces from one unit
            // above the object to four units below it are found.
            Vector3 rayStart = transform.position + Vector3.up * _groundCheckStartOffset;

            if (Physics.Raycast(rayStart, Vector3.down, out var hit, _maxGroundCheckDistance, _groundMask.Value))
            {
                return hit.point + Vector3.up * _spawnHeightOffset;
            }

            // When nothing is hit within range, the object moves to the raised start point rather
            // than staying where it was.
            return fallbackPosition;
        }
    }
}
