/*
 * Moves and turns an optional transform to a hit point so its forward axis points into the
 * surface.
 */
using UnityEngine;

namespace Bralezo.Scripts
{
    public class ActorHitParticle : MonoBehaviour
    {
        [SerializeField]
        private Transform _setOnHitPointTransform;

        public void PlayParticle(Vector3 hitPoint, Vector3 hitNormal)
        {
            if (_setOnHitPointTransform != null)
            {
                _setOnHitPointTransform.position = hitPoint;
                // LookRotation of the negated normal faces into the surface; with no transform
                // assigned, nothing happens.
                _setOnHitPointTransform.rotation = Quaternion.LookRotation(-hitNormal);
            }
        }
    }
}
