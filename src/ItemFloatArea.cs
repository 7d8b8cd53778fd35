/*
 * Makes the items held by a linked drop area hover, on the state-authority peer only. Each item
 * gets its own empty target object that orbits and bobs under this transform, and every network
 * tick the item's rigidbody is eased toward that target. The drop area's items-changed event keeps
 * the item-to-target map in step: it adds targets for new items and tears down targets for items
 * that left or were destroyed. IsFloatAreaActive gates the motion and switches the items'
 * kinematic-when-dropped flag, so the easing does not compete with physics.
 */
using System.Collections.Generic;
using System.Linq;
using Fusion;
using Bralezo.Scripts.Gameplay.Inventory;
using Bralezo.Scripts.Utils.Extensions;
using UnityEngine;
using GodspearP.GTween;
using Bralezo.Scripts.Gameplay.Network.Items;
using GodspearP.BasicUtilities;
using QFSW.QC.UI;

namespace Bralezo.Scripts
{
    public class ItemFloatArea : NetworkBehaviour
    {
        [SerializeField] private ItemDropArea _dropArea;
        private bool _isFloatAreaActive = false;
        
        /// <summary>
        /// Maps each floating item to its inner Floater object. The Floater's parent is the orbit
        /// pivot, and that parent is what gets destroyed on removal.
        /// </summary>
        private Dictionary<Item, GameObject> _floatItemTransformKVPs = new();

        /// <summary>
        /// The spin tweens take 360 divided by a random value in this range as their duration in
        /// seconds, so with 0.5 to 2 one turn lasts between 720 and 180 seconds.
        /// </summary>
        [SerializeField] private Vector2 _floatSpeedMinMax = new Vector2(0.5f, 2f);
        [SerializeField] private Vector2 _floatHeightOffsetMinMax = new Vector2(0.5f, 2f);
        [SerializeField] private Vector2 _floatHoverTimeMinMax = new Vector2(2f, 3f);
        
        [SerializeField] private float _lerpSpeed = 1f;
        
        [SerializeField] private Vector2 _minMaxFloatHeight = Vector2.one;
        
        [SerializeField] private Vector2 _minMaxFloatRadius = Vector2.one;
        
        public bool IsFloatAreaActive
        {
            get => _isFloatAreaActive;
            set
            {
                // Setting the same value again does nothing, so the kinematic flags are rewritten
                // only on a real change.
                if (_isFloatAreaActive == value)
                {
                    return;
                } 
                else
                {
                    _isFloatAreaActive = value;
                    if (_isFloatAreaActive)
                    {
                        SetAllFloatersKinematic(true);
                    }
                    else
                    {
                        SetAllFloatersKinematic(false);
                    }
                }
            }
        }
        
        public override void Spawned()
        {
            // Only the state authority subscribes, which matches FixedUpdateNetwork doing nothing
            // on other peers.
            if(HasStateAuthority)
                _dropArea.OnItemsChanged += UpdateFloaters;
        }

        private void OnDestroy()
        {
            if(HasStateAuthority)
                _dropArea.OnItemsChanged -= UpdateFloaters;
        }

        public override void FixedUpdateNetwork()
        { 
            if(!HasStateAuthority) return;
            LerpFloaters();
        }

        private void UpdateFloaters(bool itemsWereDestroyed)
        {
            foreach(var item in _dropArea.ItemsInArea)
            {
                if(!_floatItemTransformKVPs.ContainsKey(item))
                {
                    AddFloater(item);
                }
            }

            // ToList takes a snapshot of the keys so RemoveFloater can change the dictionary
            // during the loop. The null test catches items Unity has destroyed.
            var itemsToRemove = _floatItemTransformKVPs.Keys.Where(item => 
                item == null || !_dropArea.ItemsInArea.Contains(item)).ToList();

            foreach (var item in itemsToRemove)
            {
                RemoveFloater(item);
            }
        }

        private void LerpFloaters()
        {
            // Destroyed items are pruned every tick before the active check, so they are cleared
            // even while floating is off.
            var keysToRemove = _floatItemTransformKVPs.Keys.Where(k => k == null).ToList();
            foreach (var key in keysToRemove)
            {
                RemoveFloater(key);
            }

            if (!_isFloatAreaActive) return;
            
            foreach (var pair in _floatItemTransformKVPs)
            {
               // Lerp with t = _lerpSpeed * DeltaTime closes a fixed fraction of the remaining gap
               // per tick. For example, 1 * 0.02 moves the item 2% closer each tick, so it eases
               // in rather than snapping.
               pair.Key.RigidBody.MovePosition(Vector3.Lerp(pair.Key.RigidBody.position, pair.Value.transform.position, _lerpSpeed * Runner.DeltaTime));
               pair.Key.RigidBody.MoveRotation(Quaternion.Lerp(pair.Key.RigidBody.rotation, pair.Value.transform.rotation, _lerpSpeed * Runner.DeltaTime));
            }
        }

        private void SetAllFloatersKinematic(bool isKinematic)
        {
            foreach (var pair in _floatItemTransformKVPs)
            {
                var item = pair.Key;
                if(!item.IsValidNetworkObject()) continue;
                item.IsKinematicWhenDropped = isKinematic;
            }
        }
        
        private void AddFloater(Item item)
        {
            var offsetObject = new GameObject("FloaterParent");
            offsetObject.transform.SetParent(transform);
            offsetObject.transform.localScale = Vector3.one;
            offsetObject.transform.localRotation = Quaternion.identity;
            offsetObject.transform.localPosition = Vector3.zero;
            // The pivot spins the floater around this area's up axis, while the floater below also
            // spins on itself and ping-pongs on local Y.
            offsetObject.LeanRotateAroundLocal(Vector3.up, 360f, 360f / _floatSpeedMinMax.RandomFloatInBounds()).setLoopClamp();
            
            var floaterObject = new GameObject("Floater");
            floaterObject.transform.SetParent(offsetObject.transform);
            floaterObject.transform.localScale = Vector3.one;
            floaterObject.transform.localRotation = Quaternion.identity;
            floaterObject.transform.localPosition = Vector3.zero;
            floaterObject.LeanRotateAroundLocal(Vector3.up, 360f, 360f / _floatSpeedMinMax.RandomFloatInBounds()).setLoopClamp();
            // Bob height and period are rolled once per item, so items drift out of phase with
            // each other.
            floaterObject.LeanMoveLocalY(_floatHeightOffsetMinMax.RandomFloatInBounds(), _floatHoverTimeMinMax.RandomFloatInBounds()).setLoopPingPong();
            
            
            // Normalizing keeps only the direction, so the distance from the center comes only
            // from _minMaxFloatRadius.
            Vector2 randomAround = Random.insideUnitCircle.normalized;
            float randomDistance = Random.Range(_minMaxFloatRadius.x, _minMaxFloatRadius.y);
            Vector2 randomCirclePosition = randomAround * randomDistance;
            
            floaterObject.transform.localPosition = new Vector3(randomCirclePosition.x, Random.Range(_minMaxFloatHeight.x, _minMaxFloatHeight.y), randomCirclePosition.y);
            
            floaterObject.transform.localRotation = Quaternion.Euler(Random.Range(0, 360), Random.Range(0, 360), Random.Range(0, 360));
            
            _floatItemTransformKVPs.Add(item, floaterObject);

            // Items added while the area is active become kinematic at once. Items added while it
            // is inactive get the flag when the area is activated.
            if(_isFloatAreaActive)
            {
                item.IsKinematicWhenDropped = true;
            }
        }

        private void RemoveFloater(Item item)
        {
            // Returns the item to normal physics before its target is removed.
            if(item != null)
            {
                item.IsKinematicWhenDropped = false;
            }
            
            if(_floatItemTransformKVPs.TryGetValue(item, out GameObject floater))
            {
                if (floater != null)
                {
                    // Destroys the pivot parent, which takes the Floater child with it.
                    Destroy(floater.transform.parent.gameObject);
                }
            }

            _floatItemTransformKVPs.Remove(item);
        }
    }
}
