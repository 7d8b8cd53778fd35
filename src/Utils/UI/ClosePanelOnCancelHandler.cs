/*
 * Closes a panel when the event system sends this object a cancel event, unless the event is
 * already marked used. With no panel assigned, Awake takes the nearest one on this object or its
 * parents, inactive ones included.
 */
using GodspearP.UIElements;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Bralezo.Scripts.Utils.UI
{
    public class ClosePanelOnCancelHandler : MonoBehaviour, ICancelHandler
    {
        [SerializeField] [Tooltip("Leave empty to select from active component.")]
        private BaseUIPanel _panel;
        
        void Awake()
        {
            if (_panel == null)
            {
                _panel = GetComponentInParent<BaseUIPanel>(true);
            }
        }
        
        public void OnCancel(BaseEventData eventData)
        {
            if (eventData.used)
            {
                return;
            }
            
            _panel.Close();
        }
    }
}
