/*
 * On the state authority, tracks networked pickups in this trigger whose first item definition is
 * in the body-part list. TryConsumeBodyPart takes the earliest tracked part still present, stops
 * tracking it, and starts a coroutine. The coroutine lowers the part straight down to the target
 * transform over _timeToMoveDown seconds, then deactivates and despawns it. Non-authority peers
 * keep no list and always report failure.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Fusion;
using Bralezo.Scripts.Gameplay.Network.Items;
using Opsive.Shared.Inventory;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.RestaurantDomain
{
    public class FoodMachineBodyPartDropArea : NetworkBehaviour
    {
        [SerializeField] private List<ItemDefinitionBase> _bodyPartItemDefinitions = new List<ItemDefinitionBase>();
        [SerializeField] private Transform _bodyPartMoveDownTransform;
        [SerializeField] private float _timeToMoveDown = 1f;
        /// <summary>
        /// Kept in entry order, so First returns the earliest part that is still tracked.
        /// </summary>
        private List<NetworkObject> _bodyPartsObjects = new List<NetworkObject>();
        
        private void OnTriggerEnter(Collider other)
        {
            if (!HasStateAuthority) return;
            
            // The pickup and NetworkObject are read from the collider's own GameObject, not its
            // parents.
            if(other.TryGetComponent(out NetworkItemPickup networkItemPickup) && 
               _bodyPartItemDefinitions.Contains(networkItemPickup.FirstItemDefinition))
            {
                var networkObject = other.GetComponent<NetworkObject>();
                // Prevents duplicates when one object enters through several colliders.
                if (!_bodyPartsObjects.Contains(networkObject))
                {
                    _bodyPartsObjects.Add(networkObject);
                }
            }
        }
        
        private void OnTriggerExit(Collider other)
        {
            if (!HasStateAuthority) return;
            
            if(other.TryGetComponent(out NetworkItemPickup networkItemPickup) && 
               _bodyPartItemDefinitions.Contains(networkItemPickup.FirstItemDefinition) &&
               _bodyPartsObjects.Contains(other.GetComponent<NetworkObject>()))
            {
                _bodyPartsObjects.Remove(other.GetComponent<NetworkObject>());
            }
        }

        public bool TryConsumeBodyPart()
        {
            if (!HasStateAuthority) return false;
            // A quick exit before the cleanup pass below.
            if(_bodyPartsObjects.Count == 0) return false;
          
            // Drops objects destroyed while tracked, which can leave the list empty and need the
            // second check.
            _bodyPartsObjects.RemoveAll(x => x == null);
            if(_bodyPartsObjects.Count == 0) return false;

            var nextBodyPart = _bodyPartsObjects.First();
            
            // Removed before the move starts, so a second call right away cannot take the same
            // part.
            _bodyPartsObjects.Remove(nextBodyPart);
            StartCoroutine(MoveDownBodyPart(nextBodyPart));

            return true;
        }

        private IEnumerator MoveDownBodyPart(NetworkObject bodyPart)
        {
            Vector3 start = bodyPart.transform.position;
            Vector3 dest = _bodyPartMoveDownTransform.position;
            
            // Snaps x and z to the target, so the motion is purely vertical after an initial
            // horizontal jump.
            start.x = dest.x;
            start.z = dest.z;

            float timeTracker = 0;
            while (timeTracker < _timeToMoveDown)
            { 
                timeTracker += Time.deltaTime;
                // Vector3.Lerp clamps the fraction to 1, so the last step lands exactly on dest.
                // For example, with 1 second and 0.02-second frames, the move takes about 50
                // frames.
                bodyPart.transform.position = Vector3.Lerp(start, dest, timeTracker / _timeToMoveDown);
                yield return null;
            }
            
            bodyPart.gameObject.SetActive(false);
            // Needs state authority, which TryConsumeBodyPart checked before starting this
            // coroutine.
            Runner.Despawn(bodyPart);
        }
    }
}
