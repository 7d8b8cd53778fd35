// Stand-in for GodspearP.UIElements' clickable, hoverable and toggleable elements and their reactors (working):
// a ClickableElement raises Clicked when clicked (a pointer click through the event system, or Click), a
// HoverableElement raises Hover when the pointer enters it (or when told through Collider_Hovered), a
// ToggleableElement flips on each click of its ClickableElement, and the reactors turn those events into
// overridable calls.
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace GodspearP.UIElements
{
    public class ClickableElement : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] private bool _isInteractable = true;

        public event EventHandler Clicked;

        public bool IsInteractable
        {
            get => _isInteractable;
            set => _isInteractable = value;
        }

        /// <summary>
        /// Raises Clicked, unless the element is not interactable and the click is not forced. A silent click is
        /// one the code makes on the player's behalf (a submit, a tab switch); it counts all the same.
        /// </summary>
        public void Click(bool isSilent = false, bool forceClick = false)
        {
            if (!_isInteractable && !forceClick)
            {
                return;
            }

            Clicked?.Invoke(this, EventArgs.Empty);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (isActiveAndEnabled)
            {
                Click();
            }
        }
    }

    [RequireComponent(typeof(ClickableElement))]
    public abstract class ClickableElementReactor : MonoBehaviour
    {
        protected ClickableElement ClickableElement { get; private set; }

        protected virtual void Awake()
        {
            ClickableElement = GetComponent<ClickableElement>();
            ClickableElement.Clicked += ClickableElement_Clicked;
        }

        protected virtual void OnDestroy()
        {
            if (ClickableElement != null)
            {
                ClickableElement.Clicked -= ClickableElement_Clicked;
            }
        }

        private void ClickableElement_Clicked(object sender, EventArgs e) => OnClicked();

        protected abstract void OnClicked();
    }

    public class HoverableElement : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public event EventHandler Hover;

        public bool IsHovered { get; private set; }

        public void Collider_Hovered(object sender, EventArgs e)
        {
            IsHovered = true;
            Hover?.Invoke(this, e);
        }

        public void Collider_Unhovered(object sender, EventArgs e)
        {
            IsHovered = false;
        }

        public void OnPointerEnter(PointerEventData eventData) => Collider_Hovered(this, EventArgs.Empty);

        public void OnPointerExit(PointerEventData eventData) => Collider_Unhovered(this, EventArgs.Empty);
    }

    [RequireComponent(typeof(ClickableElement))]
    public class ToggleableElement : MonoBehaviour
    {
        [SerializeField] private bool _isToggledOn;
        [SerializeField] private bool _canBeToggled = true;

        private ClickableElement _clickableElement;

        public event EventHandler ToggledOn;

        public event EventHandler ToggledOff;

        public bool IsToggledOn => _isToggledOn;

        /// <summary>
        /// While false, clicks leave the toggle as it is (SetToggle still sets it).
        /// </summary>
        public bool CanBeToggled
        {
            get => _canBeToggled;
            set => _canBeToggled = value;
        }

        public ClickableElement ClickableElement
        {
            get
            {
                if (_clickableElement == null)
                {
                    _clickableElement = GetComponent<ClickableElement>();
                }

                return _clickableElement;
            }
        }

        private void Awake()
        {
            ClickableElement.Clicked += ClickableElement_Clicked;
        }

        private void OnDestroy()
        {
            if (_clickableElement != null)
            {
                _clickableElement.Clicked -= ClickableElement_Clicked;
            }
        }

        /// <summary>
        /// Sets the state; ToggledOn or ToggledOff is raised when it changes, unless silent.
        /// </summary>
        public void SetToggle(bool isOn, bool isSilent = false)
        {
            if (_isToggledOn == isOn)
            {
                return;
            }

            _isToggledOn = isOn;
            if (isSilent)
            {
                return;
            }

            (isOn ? ToggledOn : ToggledOff)?.Invoke(this, EventArgs.Empty);
        }

        private void ClickableElement_Clicked(object sender, EventArgs e)
        {
            if (_canBeToggled)
            {
                SetToggle(!_isToggledOn);
            }
        }
    }

    [RequireComponent(typeof(ToggleableElement))]
    public abstract class ToggleableElementReactor : MonoBehaviour
    {
        private ToggleableElement _toggleableElement;

        protected ToggleableElement ToggleableElement
        {
            get
            {
                if (_toggleableElement == null)
                {
                    _toggleableElement = GetComponent<ToggleableElement>();
                }

                return _toggleableElement;
            }
        }

        protected virtual void Awake()
        {
            ToggleableElement.ToggledOn += ToggleableElement_ToggledOn;
            ToggleableElement.ToggledOff += ToggleableElement_ToggledOff;
        }

        protected virtual void OnDestroy()
        {
            if (_toggleableElement != null)
            {
                _toggleableElement.ToggledOn -= ToggleableElement_ToggledOn;
                _toggleableElement.ToggledOff -= ToggleableElement_ToggledOff;
            }
        }

        private void ToggleableElement_ToggledOn(object sender, EventArgs e) => OnToggledOn();

        private void ToggleableElement_ToggledOff(object sender, EventArgs e) => OnToggledOff();

        protected abstract void OnToggledOn();

        protected abstract void OnToggledOff();
    }
}
