// Stand-in for UnityEngine.UI's Selectable and Navigation (working: interactable, with the canvas groups
// above it; explicit and automatic navigation by direction; deselection when it stops being interactable).
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct Navigation
    {
        [Flags]
        public enum Mode
        {
            None = 0,
            Horizontal = 1,
            Vertical = 2,
            Automatic = 3,
            Explicit = 4
        }

        [SerializeField] private Mode m_Mode;
        [SerializeField] private Selectable m_SelectOnUp;
        [SerializeField] private Selectable m_SelectOnDown;
        [SerializeField] private Selectable m_SelectOnLeft;
        [SerializeField] private Selectable m_SelectOnRight;

        public Mode mode
        {
            get => m_Mode;
            set => m_Mode = value;
        }

        public Selectable selectOnUp
        {
            get => m_SelectOnUp;
            set => m_SelectOnUp = value;
        }

        public Selectable selectOnDown
        {
            get => m_SelectOnDown;
            set => m_SelectOnDown = value;
        }

        public Selectable selectOnLeft
        {
            get => m_SelectOnLeft;
            set => m_SelectOnLeft = value;
        }

        public Selectable selectOnRight
        {
            get => m_SelectOnRight;
            set => m_SelectOnRight = value;
        }
    }

    /// <summary>
    /// Unlike Unity's Selectable, this stub has no colour, sprite or animation transitions, so
    /// selection and interactability changes alter no visuals.
    /// </summary>
    public class Selectable : UIBehaviour, ISelectHandler, IDeselectHandler
    {
        // Enabled selectables, the candidates of automatic navigation.
        private static readonly List<Selectable> s_selectables = new List<Selectable>();

        [SerializeField] private Navigation m_Navigation = new Navigation { mode = Navigation.Mode.Automatic };
        [SerializeField] private bool m_Interactable = true;

        public Navigation navigation
        {
            get => m_Navigation;
            set => m_Navigation = value;
        }

        public bool interactable
        {
            get => m_Interactable;
            set
            {
                if (m_Interactable == value)
                {
                    return;
                }

                m_Interactable = value;
                EventSystem eventSystem = EventSystem.current;
                if (!value && eventSystem != null && eventSystem.currentSelectedGameObject == gameObject)
                {
                    eventSystem.SetSelectedGameObject(null);
                }
            }
        }

        /// <summary>
        /// Interactable, and no enabled canvas group above it (up to one that ignores its parents) blocks it.
        /// </summary>
        public virtual bool IsInteractable()
        {
            if (!m_Interactable)
            {
                return false;
            }

            // Unity stores the canvas groups' verdict when it is told the groups changed and reads
            // that here, but this stub walks up the parents on every call.
            for (Transform current = transform; current != null; current = current.parent)
            {
                bool stop = false;
                foreach (CanvasGroup group in current.GetComponents<CanvasGroup>())
                {
                    if (group.enabled && !group.interactable)
                    {
                        return false;
                    }

                    stop |= group.ignoreParentGroups;
                }

                if (stop)
                {
                    break;
                }
            }

            return true;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            s_selectables.Add(this);
        }

        protected override void OnDisable()
        {
            s_selectables.Remove(this);
            base.OnDisable();
        }

        /// <summary>
        /// Empty in this stub, whereas Unity's OnSelect and OnDeselect move the selectable into or
        /// out of its selected visual state.
        /// </summary>
        public virtual void OnSelect(BaseEventData eventData)
        {
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
        }

        public virtual Selectable FindSelectableOnUp() => FindSelectableOn(Navigation.Mode.Vertical, m_Navigation.selectOnUp, Vector3.up);

        public virtual Selectable FindSelectableOnDown() => FindSelectableOn(Navigation.Mode.Vertical, m_Navigation.selectOnDown, Vector3.down);

        public virtual Selectable FindSelectableOnLeft() => FindSelectableOn(Navigation.Mode.Horizontal, m_Navigation.selectOnLeft, Vector3.left);

        public virtual Selectable FindSelectableOnRight() => FindSelectableOn(Navigation.Mode.Horizontal, m_Navigation.selectOnRight, Vector3.right);

        private Selectable FindSelectableOn(Navigation.Mode axis, Selectable explicitTarget, Vector3 localDirection)
        {
            if (m_Navigation.mode == Navigation.Mode.Explicit)
            {
                return explicitTarget;
            }

            return (m_Navigation.mode & axis) != 0 ? FindSelectable(transform.rotation * localDirection) : null;
        }

        /// <summary>
        /// Automatic navigation: among the other enabled, interactable, navigable selectables whose centre lies
        /// ahead of this one's edge in that direction, the one most in line and nearest (distance along the
        /// direction over the squared distance) wins.
        /// </summary>
        private Selectable FindSelectable(Vector3 direction)
        {
            direction = direction.normalized;
            Vector3 origin = transform.TransformPoint(EdgePoint(transform as RectTransform, Quaternion.Inverse(transform.rotation) * direction));
            Selectable best = null;
            float bestScore = 0f;
            foreach (Selectable candidate in s_selectables)
            {
                if (candidate == this || !candidate.IsInteractable() || candidate.navigation.mode == Navigation.Mode.None)
                {
                    continue;
                }

                var candidateRect = candidate.transform as RectTransform;
                Vector3 centre = candidateRect != null ? candidate.transform.TransformPoint(candidateRect.rect.center) : candidate.transform.position;
                Vector3 offset = centre - origin;
                float along = Vector3.Dot(direction, offset);
                if (along <= 0f)
                {
                    continue;
                }

                float score = along / offset.sqrMagnitude;
                if (score > bestScore)
                {
                    bestScore = score;
                    best = candidate;
                }
            }

            return best;
        }

        /// <summary>
        /// The point where a ray from the rect's centre in that local direction leaves the rect (the centre
        /// for a plain transform).
        /// </summary>
        private static Vector2 EdgePoint(RectTransform rectTransform, Vector2 localDirection)
        {
            if (rectTransform == null)
            {
                return Vector2.zero;
            }

            Rect rect = rectTransform.rect;
            float largest = Mathf.Max(Mathf.Abs(localDirection.x), Mathf.Abs(localDirection.y));
            if (largest > 0f)
            {
                localDirection /= largest;
            }

            return rect.center + new Vector2(rect.width * localDirection.x * 0.5f, rect.height * localDirection.y * 0.5f);
        }
    }
}
