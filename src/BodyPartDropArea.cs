/*
 * Tracks which pickup objects, among those whose first item definition is in a configured list,
 * are currently inside this trigger volume, and groups the touching GameObjects by that
 * definition. Entering adds the object to its group and leaving removes it. Each change refreshes
 * the ingredient HUD singleton and raises the matching UnityEvent. The grouped map is exposed by
 * reference through BodyPartTypeToAmount.
 */
using System.Collections.Generic;
using Fusion;
using Bralezo.Scripts.Gameplay.Inventory;
using Bralezo.Scripts.Gameplay.Network.Items;
using Bralezo.Scripts.Gameplay.UI;
using Bralezo.Scripts.Utils;
using Opsive.Shared.Inventory;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;

namespace Bralezo.Scripts
{
    [System.Serializable]
    public class BodyPartTypeData
    {
        /// <summary>
        /// Objects of one item definition that are inside the area; the list length is how many are
        /// present.
        /// </summary>
        public List<GameObject> BodyPart;
    }
    
    [System.Obsolete]
    public class BodyPartDropArea : NetworkBehaviour
    {
        [SerializeField] private List<ItemDefinitionBase> _bodyPartItemDefinitions = new();
        /// <summary>
        /// Keyed by item definition. Entries are created on first entry and never removed here, so
        /// a type can map to an empty list after all its objects leave.
        /// </summary>
        [SerializeField] private SerializedDictionary<ItemDefinitionBase, BodyPartTypeData> _bodyPartTypeToAmount = new();
        public UnityEvent OnBodyPartDroppedIn = new();
        public UnityEvent OnBodyPartRemoved = new();
        
        public Dictionary<ItemDefinitionBase, BodyPartTypeData> BodyPartTypeToAmount => _bodyPartTypeToAmount;

        private void OnTriggerEnter(Collider other)
        {
            if (other.TryGetComponent(out NetworkItemPickup networkItemPickup) &&
                _bodyPartItemDefinitions.Contains(networkItemPickup.FirstItemDefinition))
            { 
                // Creates the group the first time a definition is seen, so the indexing below
                // cannot miss.
                if (!_bodyPartTypeToAmount.ContainsKey(networkItemPickup.FirstItemDefinition)) 
                {
                    _bodyPartTypeToAmount.Add(networkItemPickup.FirstItemDefinition, new BodyPartTypeData());
                    _bodyPartTypeToAmount[networkItemPickup.FirstItemDefinition].BodyPart = new List<GameObject>();
                }

                // Stops one object from being counted twice when the trigger fires again for an
                // object that is already recorded.
                if (_bodyPartTypeToAmount[networkItemPickup.FirstItemDefinition].BodyPart.Contains(other.gameObject))
                {
                    return;
                }
                
                _bodyPartTypeToAmount[networkItemPickup.FirstItemDefinition].BodyPart.Add(other.gameObject);
                
                // The HUD is refreshed before the event fires, so listeners run after the HUD
                // already shows the new counts.
                SingletonMonoBehaviour<GameHUD>.Instance.RefreshIngredientHud();
                
                OnBodyPartDroppedIn.Invoke();
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (other.TryGetComponent(out NetworkItemPickup networkItemPickup) &&
                _bodyPartItemDefinitions.Contains(networkItemPickup.FirstItemDefinition))
            {
                _bodyPartTypeToAmount[networkItemPickup.FirstItemDefinition].BodyPart.Remove(other.gameObject);
                
                SingletonMonoBehaviour<GameHUD>.Instance.RefreshIngredientHud();
                
                OnBodyPartRemoved.Invoke();
            }
        }
    }
}
