/*
 * A Unity UI Selectable that ties keyboard or gamepad navigation to the project's panel and
 * element components. In Awake it finds its owning BaseUIPanel when none is set, along with that
 * panel's NavigationPanel, so both lookups happen once. Selecting and deselecting forward hover
 * events, and submitting triggers a click. Cancelling either closes the panel or moves selection
 * to a chosen object, and the directional lookups can step past non-interactable neighbours.
 */
using System;
using GodspearP.UIElements;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Bralezo.Scripts.Utils.UI
{
    public class SelectableElement : Selectable, ISubmitHandler, ICancelHandler
    {
        [SerializeField] [Tooltip("Leave empty to autoselect.")] private BaseUIPanel _panel;
        [SerializeField] private bool _skipDisabledSelectables = true;
        [SerializeField] private bool _notifyWhenSelectable;
        [SerializeField] private bool _closePanelOnCancel;
        [SerializeField] private GameObject _selectObjectOnCancel;
        [SerializeField] private HoverableElement _hoverable;
        [SerializeField] private ClickableElement _clickable;

        private NavigationPanel _navigationPanel;
        
        protected override void Awake()
        {
            base.Awake();
            
            if (_panel == null)
            {
                // Searches inactive parents too, so an element under a closed panel still finds
                // its panel.
                _panel = GetComponentInParent<BaseUIPanel>(true);
            }
            
            if (_panel != null)
            {
                _navigationPanel = _panel.GetComponent<NavigationPanel>();
            }
        }

        protected override void OnEnable()
        {
            // Interactable follows the enabled state, so the directional Find overrides of
            // neighbouring elements skip this one while it is disabled.
            interactable = true;
            base.OnEnable();

            // The navigation panel hears that this element can now be selected only when this
            // option is turned on.
            if (_navigationPanel != null && _notifyWhenSelectable)
            {
                _navigationPanel.ElementBecameSelectable(this);
            }
        }

        protected override void OnDisable()
        {
            interactable = false;
            base.OnDisable();
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            _hoverable?.Collider_Hovered(this, EventArgs.Empty);
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            base.OnDeselect(eventData);
            _hoverable?.Collider_Unhovered(this, EventArgs.Empty);
        }

        public void OnSubmit(BaseEventData eventData)
        {
            _clickable?.Click(false, false);
        }

        public override Selectable FindSelectableOnUp()
        {
            var up = base.FindSelectableOnUp();
            // Skipping asks the disabled neighbour for its own next element in the same direction.
            // If that neighbour is a SelectableElement with skipping on, this repeats until an
            // interactable element or null is found. A plain Selectable returns its neighbour
            // without further checks.
            if (_skipDisabledSelectables && up != null && !up.interactable)
            {
                return up.FindSelectableOnUp();
            }
            return up;
        }
        public override Selectable FindSelectableOnDown()
        {
            var down = base.FindSelectableOnDown();
            if (_skipDisabledSelectables && down != null && !down.interactable)
            {
                return down.FindSelectableOnDown();
            }
            return down;
        }
        public override Selectable FindSelectableOnLeft()
        {
            var left = base.FindSelectableOnLeft();
            if (_skipDisabledSelectables && left != null && !left.interactable)
            {
                return left.FindSelectableOnLeft();
            }
            return left;
        }
        public override Selectable FindSelectableOnRight()
        {
            var right = base.FindSelectableOnRight();
            if (_skipDisabledSelectables && right != null && !right.interactable)
            {
                return right.FindSelectableOnRight();
            }
            return right;
        }


        public void OnCancel(BaseEventData eventData)
        {
            // Closing takes priority: while it is set, _selectObjectOnCancel is ignored, even if
            // the panel is already closed.
            if (_closePanelOnCancel)
            {
                if (_panel?.IsOpen ?? false)
                {
                    _panel?.Close();
                }
            }
            else if (_selectObjectOnCancel != null)
            {
                EventSystem.current.SetSelectedGameObject(_selectObjectOnCancel);
            }
        }
    }
}
