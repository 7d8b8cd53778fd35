/*
 * Collects Items whose colliders enter this trigger, but only if they are spawned, not held and
 * nearly at rest. Each accepted item fires a UnityEvent with its transform. The area also provides
 * a fixed drop pose slightly above itself, plus helpers that put an object or Item there. Typed
 * queries search the items currently inside and return the first component of the requested type.
 */
using System.Linq;
using Bralezo.Scripts.Utils;
using Bralezo.Scripts.Utils.Extensions;
using UnityEngine;
using UnityEngine.Events;

namespace Bralezo.Scripts.Gameplay.Inventory
{
    public class ItemDropArea : TriggerArea<Item>
    {
        [SerializeField] private float _dropHeightOffset = 0.05f;

        /// <summary>
        /// A free item moving faster than this, such as one still falling, is not accepted by
        /// TryGetItem.
        /// </summary>
        [Tooltip("Max velocity items can have to be detected (ignore moving items).")] [SerializeField] private float _maxItemVelocity = 0.25f;

        [Space] [SerializeField] private UnityEvent<Transform> _onItemDropped;
            
        /// <summary>
        /// Squared once in Start so it can be compared with sqrMagnitude without a square root;
        /// 0.25 becomes 0.0625.
        /// </summary>
        private float _maxItemVelocitySqrd;
            
        public Vector3 DropPosition => transform.position + Vector3.up * _dropHeightOffset;
        public Quaternion DropRotation => Quaternion.LookRotation(transform.forward, Vector3.up);

        private void Start()
        {
            _maxItemVelocitySqrd = _maxItemVelocity * _maxItemVelocity;
                
            // Subscribed in Start, so entries before Start don't reach _onItemDropped.
            OnItemEnter += (item) =>
            {
                _onItemDropped?.Invoke(item.transform);
            };
        }

        /// <summary>
        /// Moves only the transform, not the rigidbody, and turns the object upright. It always
        /// returns true.
        /// </summary>
        public bool DropItem(GameObject item)
        {
            item.transform.position = transform.position + Vector3.up * _dropHeightOffset;
            item.transform.up = Vector3.up;
                
            return true;
        }

        public void SnapToLocation(Transform t)
        {
            t.position = DropPosition;
            t.rotation = DropRotation;
        }
        
        /// <summary>
        /// Goes through Item.SetPositionAndRotation, so the rigidbody is moved too and a dynamic
        /// body's velocity is cleared.
        /// </summary>
        public void SnapToLocation(Item item)
        {
            item.SetPositionAndRotation(DropPosition, DropRotation);
        }

        protected override bool TryGetItem(Collider other, out Item item)
        {
            // The search goes up through the parents, so colliders on child objects still resolve
            // to their Item.
            item = other.GetComponentInParent<Item>();
            return item != null && item.IsSpawned && !item.IsHeld && item.RigidBody.linearVelocity.sqrMagnitude <= _maxItemVelocitySqrd;
        }

        public bool HasItem<T>()
        {
            return TryGetItem<T>(out _);
        }
        
        /// <summary>
        /// Destroyed entries are filtered out first. Only the first item with a T component on its
        /// own GameObject is returned, in ItemsInArea order.
        /// </summary>
        public bool TryGetItem<T>(out T item)
        {
            item = ItemsInArea
                   .Where(candidate => candidate.IsValidUnityObject())
                   .Select(candidate => candidate.GetComponent<T>())
                   .FirstOrDefault(candidate => candidate != null);
            
            return item != null;
        }
        
        public bool TryGetItemByData<T>(ItemData data, out T item) 
        {
            item = ItemsInArea
                   .Where(candidate => candidate.IsValidUnityObject() && candidate.Data == data)
                   .Select(candidate => candidate.GetComponent<T>())
                   .FirstOrDefault(candidate => candidate != null);
            
            return item != null;
        }
    }
}
