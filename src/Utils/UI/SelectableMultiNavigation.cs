/*
 * Gives a Selectable explicit navigation, chosen for each direction from an ordered list of
 * candidates. The navigation is rebuilt every time the Selectable is selected, taking the first
 * candidate that is active, enabled and interactable, so the links follow the candidates' current
 * state.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Bralezo.Scripts.Utils.UI
{
    [RequireComponent(typeof(Selectable))]
    public class SelectableMultiNavigation : MonoBehaviour, ISelectHandler
    {
        [SerializeField] private Selectable[] _selectOnUp;
        [SerializeField] private Selectable[] _selectOnDown;
        [SerializeField] private Selectable[] _selectOnLeft;
        [SerializeField] private Selectable[] _selectOnRight;

        private Selectable _selectable;
        
        private void Awake()
        {
            _selectable = GetComponent<Selectable>();
        }

        public void OnSelect(BaseEventData eventData)
        {
            RefreshNavigation();
        }

        public void RefreshNavigation()
        {
            // In explicit mode, a direction with no usable candidate gets no automatic fallback.
            var navigation = new Navigation();
            navigation.mode = Navigation.Mode.Explicit;
            navigation.selectOnUp = FindFirstSelectable(_selectOnUp);
            navigation.selectOnRight = FindFirstSelectable(_selectOnRight);
            navigation.selectOnDown = FindFirstSelectable(_selectOnDown);
            navigation.selectOnLeft = FindFirstSelectable(_selectOnLeft);
            _selectable.navigation = navigation;
        }

        /// <summary>
        /// Earlier entries win. An empty list, or one with no usable entry, returns null and leaves
        /// that direction without a target.
        /// </summary>
        private Selectable FindFirstSelectable(Selectable[] candidates)
        {
            foreach (var selectable in candidates)
            {
                if (selectable != null && selectable.isActiveAndEnabled && selectable.interactable)
                {
                    return selectable;
                }
            }
            return null;
        }
    }
}
