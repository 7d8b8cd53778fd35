// Stand-in for UnityEngine.EventSystems' EventSystem, UIBehaviour and event data (working: the current
// event system and its selection, which raises OnDeselect/OnSelect on the old/new object's handlers).
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake()
        {
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void OnDisable()
        {
        }

        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class EventSystem : UIBehaviour
    {
        // Enabled event systems in the order they were enabled; the first one is current, as in Unity.
        private static readonly List<EventSystem> s_eventSystems = new List<EventSystem>();

        private GameObject _currentSelected;
        private bool _selecting;

        public static EventSystem current => s_eventSystems.Count > 0 ? s_eventSystems[0] : null;

        public GameObject currentSelectedGameObject => _currentSelected;

        protected override void OnEnable()
        {
            base.OnEnable();
            s_eventSystems.Add(this);
        }

        protected override void OnDisable()
        {
            s_eventSystems.Remove(this);
            base.OnDisable();
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            // A selection made from inside a select/deselect handler is refused, as in Unity.
            if (_selecting)
            {
                Debug.LogError($"Attempting to select {selected} while already selecting an object.");
                return;
            }

            _selecting = true;
            try
            {
                if (selected == _currentSelected)
                {
                    return;
                }

                var eventData = new BaseEventData(this);
                ExecuteEvents.Execute(_currentSelected, eventData, ExecuteEvents.deselectHandler);
                _currentSelected = selected;
                ExecuteEvents.Execute(_currentSelected, eventData, ExecuteEvents.selectHandler);
            }
            finally
            {
                _selecting = false;
            }
        }
    }

    public abstract class AbstractEventData
    {
        protected bool m_Used;

        public virtual bool used => m_Used;

        public virtual void Use() => m_Used = true;
    }

    public class BaseEventData : AbstractEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public Vector2 position { get; set; }

        // No raycasters run here, so no camera is found: as for a screen-space overlay canvas.
        public Camera enterEventCamera => null;
    }
}
