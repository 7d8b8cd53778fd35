/*
 * Exposes an item's left- and right-hand IK grip transforms. A point is reported as null when it
 * is unassigned or inactive in the hierarchy, so IK code treats disabled points as absent.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Bralezo.Scripts.Gameplay.Inventory
{
    public class ItemIkPoints : MonoBehaviour
    {
        /// <summary>
        /// Keeps values that were serialized under the old field name.
        /// </summary>
        [FormerlySerializedAs("_lefthandIkPoint")]
        [SerializeField] 
        private Transform _leftHandIkPoint;
        
        [SerializeField] 
        private Transform _rightHandIKPoint;

        public Transform LefthandIkPoint
        {
            get
            {
                if (_leftHandIkPoint == null)
                    return null;

                if (!_leftHandIkPoint.gameObject.activeInHierarchy)
                    return null;

                return _leftHandIkPoint;
            }
        }

        public Transform RightHandIKPoint
        {
            get
            {
                if (_rightHandIKPoint == null)
                    return null;

                if (!_rightHandIKPoint.gameObject.activeInHierarchy)
                    return null;

                return _rightHandIKPoint;
            }
        }
    }
}
