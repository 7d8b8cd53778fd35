/*
 * Shows one slot of a level display as either a police icon or a customer icon. Show enables only
 * the handler for the chosen type, applies the active or inactive look through it, and then
 * activates the slot. _activeHandler keeps the handler that was chosen last.
 */
using Bralezo.Scripts.Theme;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Punishment.UI
{
    public class PoliceLevelIcon : MonoBehaviour
    {
        public enum IconType
        {
            Police,
            Customer
        }

        [SerializeField] private UiStateHandler _police;
        [SerializeField] private UiStateHandler _customer;

        private UiStateHandler _activeHandler;
        
        public void Show(IconType iconType, bool active)
        {
            if (iconType == IconType.Customer)
            {
                _activeHandler = _customer;
                _customer.gameObject.SetActive(true);
                _police.gameObject.SetActive(false);
            }
            else
            {
                _activeHandler = _police;
                _customer.gameObject.SetActive(false);
                _police.gameObject.SetActive(true);
            }

            _activeHandler.ApplyState(active);
            
            gameObject.SetActive(true);
        }
    }
}
