/*
 * Finds the surface the character stands on by casting a one-unit ray straight down from
 * _raycastOrigin against the configured ground layers, and remembers the last surface it found.
 */
using Bralezo.Scripts.Environment;
using Bralezo.Scripts.Utils.Configuration;
using UnityEngine;

namespace Bralezo.Scripts.CharacterController
{
    public class CharacterSurfaceDetector : MonoBehaviour
    {
        [SerializeField] private LayerMaskVariable _groundLayerMaskVariable;
        [SerializeField] private Transform _raycastOrigin;
        private SurfaceData _lastDetectedSurface;

        /// <summary>
        /// Returns the hit collider's SurfaceData and caches it. If nothing is hit, or the collider
        /// has no SurfaceDataIdentifier, it returns the cached value instead. That value stays at
        /// the field default until the first successful hit.
        /// </summary>
        public SurfaceData CheckSurface()
        {
            if (Physics.Raycast(
                    _raycastOrigin.position,
                    Vector3.down,
                    out var hit,
                    distance: 1f,
                    layerMask: _groundLayerMaskVariable.Value)
                && hit.collider.TryGetComponent<SurfaceDataIdentifier>(out var surfaceDataIdentifier))
            {
                _lastDetectedSurface = surfaceDataIdentifier.SurfaceData;
                return surfaceDataIdentifier.SurfaceData;
            }
            
            return _lastDetectedSurface;
        }
    }
}
