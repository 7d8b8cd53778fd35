using System.Collections.Generic;
using System.Linq;
using Bralezo.Scripts.Utils.Extensions;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters
{
    /// <summary>
    /// Component to mark a transform as something a character should look at. Useful for making ShadowLurkers look at
    /// more than just the player capsule, or if you want a player to look at something else while still looking like
    /// their actual head is moving somewhere else.
    /// </summary>
    public class LookTarget : MonoBehaviour
    {
        [SerializeField]
        private List<Transform> _targets = new List<Transform>();
        
        /// <summary>
        /// Returns null when no target is active in the hierarchy.
        /// </summary>
        public Transform PrimaryLookTarget => _targets.FirstOrDefault(t => t.gameObject.activeInHierarchy);
        public IReadOnlyList<Transform> Targets => _targets;
        
        private void Awake()
        {
            // Invalid entries are pruned once at Awake; targets destroyed later stay in the list.
            _targets.RemoveAll(t => !t.IsValidUnityObject());
        }
        
        public Transform GetNearestTargetFromPoint(Vector3 point)
        {
            if (_targets == null)
            {
                return transform;
            }
            
            // A single target is returned even when it is inactive, unlike the search below.
            if (_targets.Count == 1)
            {
                return _targets[0];
            }
            
            Transform closestTarget = null;
            var closestDistance = float.MaxValue;
            
            // Inactive targets are skipped, so the result is null when every target is inactive.
            foreach (var target in _targets)
            {
                if (!target.gameObject.activeInHierarchy) continue;
                
                var distance = (target.transform.position - point).sqrMagnitude;
                if (distance < closestDistance)
                {
                    closestDistance = distance;
                    closestTarget = target.transform;
                }
            }
            
            return closestTarget;
        }
    }
}
