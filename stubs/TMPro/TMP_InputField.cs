// Stand-in for TextMeshPro's TMP_InputField (working: holds its text; selecting it starts editing
// (isFocused from the next LateUpdate, as in TextMeshPro) unless shouldActivateOnSelect is off, and
// deselecting or disabling it ends editing).
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] private bool m_ShouldActivateOnSelect = true;

        private bool _allowInput;
        private bool _activateNextUpdate;

        public string text
        {
            get => m_Text;
            // Setting text here only stores it; TextMeshPro's setter also applies the field's
            // content rules and raises onValueChanged.
            set => m_Text = value ?? string.Empty;
        }

        public bool isFocused => _allowInput;

        public bool shouldActivateOnSelect
        {
            get => m_ShouldActivateOnSelect;
            set => m_ShouldActivateOnSelect = value;
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            if (m_ShouldActivateOnSelect)
            {
                _activateNextUpdate = true;
            }
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            EndEditing();
            base.OnDeselect(eventData);
        }

        protected override void OnDisable()
        {
            EndEditing();
            base.OnDisable();
        }

        protected virtual void LateUpdate()
        {
            if (_activateNextUpdate)
            {
                _activateNextUpdate = false;
                _allowInput = IsActive() && IsInteractable();
            }
        }

        private void EndEditing()
        {
            _activateNextUpdate = false;
            _allowInput = false;
        }
    }
}
