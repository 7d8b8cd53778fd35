using System.Collections;
using GodspearP.UIElements;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Bralezo.Scripts.Utils.UI
{
    [RequireComponent(typeof(BaseUIPanel))]
    public class NavigationPanel : MonoBehaviour, ICancelHandler
    {
        [SerializeField] private GameObject _selectObjectOnOpen;
        [FormerlySerializedAs("_deselectGameObjectOnClose")] [SerializeField]
        private bool _deselectObjectOnClose = true;

        public bool ReOpenWithLastSelected;
        
        [SerializeField] [Tooltip("If true will reselect the default game object if none is selected while this panel is open.")] 
        private bool _keepObjectSelectedWhileOpen;
        [SerializeField] private bool _closePanelOnCancel = true;
        
        private BaseUIPanel _panel;
        private Coroutine _selectCoroutine;
        private GameObject _lastSelectedGameObject;
        private GameObject _objectToSelect;
        
        private void Awake()
        {
            _panel = GetComponent<BaseUIPanel>();
        }
        
        private void OnEnable()
        {
            // it is possible this opens AFTER the player controller, the action may get processed before this script
            // runs. So we subscribe to the panel events instead.
            _panel.Opened += OnOpened;
            _panel.Closed += OnClosed;

            // If the panel is already open when this is enabled, its Opened event has passed, so
            // the open logic runs now.
            if (_panel.IsOpen)
            {
                OnOpened(this, System.EventArgs.Empty);
            }
        }

        private void OnDisable()
        {
            _panel.Opened -= OnOpened;
            _panel.Closed -= OnClosed;

            if (_deselectObjectOnClose)
            {
                EventSystem.current?.SetSelectedGameObject(null); // clear selection
            }
        }

        private void OnOpened(object sender, System.EventArgs e)
        {
            // The last selection wins when re-opening with it enabled, with the default object
            // used if it is null or destroyed.
            GameObject selectedOnOpen = ReOpenWithLastSelected ? _lastSelectedGameObject : null;
            if (selectedOnOpen == null)
            {
                selectedOnOpen = _selectObjectOnOpen;
            }
            
            if (selectedOnOpen != null)
            {
                // set initial default game object to select; using coroutine to wait a frame as the cancel event
                // would StillActive event system is ignored if called on the previous frame. This actually just
                // waits a minimum of 1 frame; so delta gets recalculated.
                if (_selectCoroutine != null)
                {
                    StopCoroutine(_selectCoroutine);
                }

                _selectCoroutine = StartCoroutine(SelectGameObject(selectedOnOpen));
            }
        }
        
        private void OnClosed(object sender, System.EventArgs e)
        {
            // stop trying to open
            if (_selectCoroutine != null)
            {
                StopCoroutine(_selectCoroutine);
                _selectCoroutine = null;
            }

            // Stored before the selection is cleared, so a re-open can bring back focus with
            // ReOpenWithLastSelected.
            _lastSelectedGameObject = EventSystem.current.currentSelectedGameObject;
            
            if (_deselectObjectOnClose)
            {
                EventSystem.current.SetSelectedGameObject(null); // clear selection
            }
        }
        
        private IEnumerator SelectGameObject(GameObject objectToSelect)
        {
            // Waits a frame so a selection made in the same frame as the cancel that opened the
            // panel is not lost.
            yield return null;  // delay at least 1 frame
            _objectToSelect = objectToSelect;
            // The panel may have closed during the wait; selection only happens while it is open.
            if (_panel.IsOpen)
            {
                EventSystem.current.SetSelectedGameObject(objectToSelect);
            }

            // automatically reselect another object (eg default object) if null is selected. Makes sure screen
            // navigation works properly if a focused button was removed (or deactivated).
            if (_keepObjectSelectedWhileOpen)
            {
                while (_panel.IsOpen)
                {
                    yield return null;
                    if (EventSystem.current.currentSelectedGameObject == null)
                    {
                        // Reselection always falls back to the default object, never the last
                        // selected one.
                        EventSystem.current.SetSelectedGameObject(_selectObjectOnOpen);
                    }
                }
            }

            _selectCoroutine = null;
        }

        /// <summary>
        /// Can be called by UI buttons or sliders that call this during the OnEnable when they become selectable.
        /// The buttons or sliders get selected if this panel is being opened (and the passed game object should be
        /// selected). This
        /// resolves issues if a panel is re-opened with selection where the button isn't another game object to
        /// select and all focus is lost.
        /// </summary>
        /// <param name="selectable">Selectable that is calling this in OnEnable.</param>
        public void ElementBecameSelectable(Selectable selectable)
        {
            EventSystem eventSystem = EventSystem.current;
            if (eventSystem == null)
            {
                return;
            }
            
            // UI button can become selectable while we don't know of a valid target (this panel has been opened but
            // selection fails before this is called), so we can set it then.
            if ((eventSystem.currentSelectedGameObject == null && selectable.gameObject == _objectToSelect) ||
                 eventSystem.currentSelectedGameObject == selectable.gameObject)
            {
                // Clearing first makes the EventSystem raise select again even when the same
                // object is already selected.
                eventSystem.SetSelectedGameObject(null);
                eventSystem.SetSelectedGameObject(selectable.gameObject);
            }
        }

        public void OnCancel(BaseEventData eventData)
        {
            // When off, cancel events are left for other handlers, such as
            // ClosePanelOnCancelHandler.
            if (!_closePanelOnCancel)
            {
                return;
            }
            
            _panel.Close();
        }

        public void ClearLastSelectedGameObject()
        {
            _lastSelectedGameObject = null;
        }
    }
}
