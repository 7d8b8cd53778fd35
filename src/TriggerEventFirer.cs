/*
 * Passes trigger entries on to subscribers of ColliderEnteredTrigger, but only for colliders whose
 * GameObject layer is in the configured mask.
 */
using System;
using GodspearP.BasicUtilities;
using UnityEngine;

namespace Bralezo.Scripts
{
    [RequireComponent(typeof(Collider))]
    public class TriggerEventFirer : MonoBehaviour
    {
        [SerializeField]
        private LayerMask _triggerLayerMask;
        
        /// <summary>
        /// This is a public delegate field rather than an event, so any holder can replace or
        /// invoke it.
        /// </summary>
        public Action<Collider> ColliderEnteredTrigger;

        private void OnTriggerEnter(Collider other)
        {
            // Colliders on layers outside the mask are ignored without any callback.
            if (other.gameObject.IsInLayerMask(_triggerLayerMask))
            {
                ColliderEnteredTrigger?.Invoke(other);
            }
        }
    }
}
