/*
 * Closes the enclosing panel when a cancel event reaches this object, unless the input field is
 * focused now or was focused at the end of the previous frame, so cancelling out of text entry
 * does not also close the panel.
 */
using GodspearP.UIElements;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Bralezo.Scripts.Menus.MainMenu
{
    [DefaultExecutionOrder(1)]
    public class ClosePanelOnInputFieldCancel : MonoBehaviour, ICancelHandler
    {
        [SerializeField, Tooltip("Leave empty to select from active component.")] private BaseUIPanel _panel;
        [SerializeField, Tooltip("Leave empty to select from active component.")] private TMP_InputField _inputField;

        bool _wasFocused;

        private void Awake()
        {
            if (_panel == null)
                _panel = GetComponentInParent<BaseUIPanel>(true);

            if (_inputField == null)
                _inputField = GetComponent<TMP_InputField>();
        }

        public void OnCancel(BaseEventData eventData)
        {
            // _wasFocused holds the focus state recorded in the previous LateUpdate, so a cancel
            // that ends editing in this frame still sees true and is ignored.
            if (_wasFocused || _inputField.isFocused || _inputField.IsActive() == false || _inputField.IsInteractable() == false)
                return;

            _panel.Close();
        }

        public void LateUpdate()
        {
            _wasFocused = _inputField.isFocused;
        }
    }
}
