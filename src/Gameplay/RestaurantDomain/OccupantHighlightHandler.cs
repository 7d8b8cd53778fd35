/*
 * Drives two indicators for the seat of the parent SeatDropLocation while that location is
 * highlighted. ToggleHighlight reacts only to its own location and hides both indicators when the
 * highlight ends. Update then polls the seat each frame and shows the dead indicator, the unknown
 * indicator, or neither.
 */
using Bralezo.Scripts.CharacterController.Detectables;
using Bralezo.Scripts.Gameplay.UI.Detectables;
using Bralezo.Scripts.Utils.Extensions;
using Bralezo.Scripts.Gameplay.Health;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.RestaurantDomain
{
    public class OccupantHighlightHandler : MonoBehaviour, IDetectableHighlightHandler
    {
        [SerializeField] private GameObject _unknownIndicator;
        [SerializeField] private GameObject _deadIndicator;

        private SeatDropLocation _seatDropLocation;
        private bool _highlighted;
        
        private void Awake()
        {
            // Found once here; ToggleHighlight compares detectables against this reference.
            _seatDropLocation = GetComponentInParent<SeatDropLocation>();
            HideAll();
        }

        public void ToggleHighlight(IDetectableObject detectable, DetectableHighlightMode highlightMode)
        {
            // Highlight events for any other detectable are ignored.
            if (detectable != _seatDropLocation)
            {
                return;
            }

            // Any mode other than NoHighlight counts as highlighted.
            _highlighted = highlightMode != DetectableHighlightMode.NoHighlight;

            if (!_highlighted)
            {
                HideAll();
            }
        }

        private void Update()
        {
            if (!_highlighted)
            {
                return;
            }

            var seat = _seatDropLocation.Seat;
            
            if (seat.Status == Seat.SeatStatus.Occupied)
            {
                // The dead check comes before the away check. A dead occupant who is also away
                // shows the dead indicator, and so does an occupant that is no longer a valid
                // network object.
                if (!seat.Occupant.IsValidNetworkObject() || seat.Occupant.LifeStatus.LifeState != LifeState.Alive)
                {
                    _deadIndicator.SetActive(true);
                    _unknownIndicator.SetActive(false);
                }
                else if (seat.OccupantStatus == Seat.OccupancyStatus.Away)
                {
                    _deadIndicator.SetActive(false);
                    _unknownIndicator.SetActive(true);
                }
                else
                {
                    HideAll();
                }
            }
            else
            {
                HideAll();
            }
        }

        private void HideAll()
        {
            _unknownIndicator.SetActive(false);
            _deadIndicator.SetActive(false);
        }
    }
}
