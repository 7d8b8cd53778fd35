/*
 * Shows its own GameObject only while the given occupant's Customer has a trait in _traitCategory.
 * It hides itself on Awake and whenever UpdateState gets null.
 */
using Bralezo.Scripts.CharacterController.NPC;
using Bralezo.Scripts.Gameplay.Characters.Roles;
using Bralezo.Scripts.Gameplay.Characters.Traits;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.RestaurantDomain
{
    public class OccupantTraitComponent : MonoBehaviour
    {
        [SerializeField] private NpcTraitCategory _traitCategory;

        private void Awake()
        {
            gameObject.SetActive(false);
        }

        public void UpdateState(NpcActor occupant)
        {
            if (occupant == null)
            {
                Hide();
                return;
            }

            // Visibility depends only on whether TryGetTrait finds a trait in this category.
            if (occupant.GetComponentInChildren<Customer>().TryGetTrait(_traitCategory, out NpcTrait trait))
            {
                gameObject.SetActive(true);
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
        
        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
