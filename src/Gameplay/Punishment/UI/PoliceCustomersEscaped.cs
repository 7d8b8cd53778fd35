/*
 * Draws one icon for each escape allowed, alerting the first totalEscaped of them; Show(2, 4), for
 * example, gives two alerted icons and then two plain ones. Icons come from a ControlList that is
 * refilled inside its update scope, and Hide resets the list and deactivates the panel.
 */
using Bralezo.Scripts.Gameplay.GameEvents;
using Bralezo.Scripts.Utils;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Punishment.UI
{
    public class PoliceCustomersEscaped : MonoBehaviour
    {
        [SerializeField] private PoliceIcon _icon;

        private ControlList<PoliceIcon> _icons;
        
        private void Awake()
        {
            _icons = new(_icon);
        }

        public void Show(int totalEscaped, int allowedToEscape)
        {
            gameObject.SetActive(true);
            
            using (_icons.UpdateScope)
            {
                for (int i = 0; i < allowedToEscape; i++)
                {
                    var icon = _icons.Get();
                    
                    icon.Show(i < totalEscaped);
                }
            }
        }
        
        public void Hide()
        {
            _icons.Reset();   
            gameObject.SetActive(false);
        }
    }
}
