/*
 * Polls a more-info input action each frame. On each change between held and released, it tells
 * every IPlayerHudMoreInfoDisplay below this object to show or hide. The _currentlyBusy flag turns
 * per-frame polling into one call per change, and the display list is fetched again on every show
 * so newly added displays are included.
 */
using Bralezo.Scripts.Input;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.UI.MoreInfo
{
    public class PlayerHudMoreInfoHandler : MonoBehaviour
    {
        [SerializeField] private InputActionConfig _moreInfoAction;

        private bool _currentlyBusy;
        private IPlayerHudMoreInfoDisplay[] _displays;

        private void Awake()
        {
            // The action stays enabled for this component's lifetime and is disabled in OnDestroy.
            _moreInfoAction.InputActionRef.action.Enable();
        }

        private void OnDestroy()
        {
            _moreInfoAction.InputActionRef.action.Disable();
        }

        private void Update()
        {
            if (_moreInfoAction.IsActionBusy)
            {
                ShowMoreInfo();
            }
            else
            {
                HideMoreInfo();
            }
        }

        private void ShowMoreInfo()
        {
            if (_currentlyBusy)
            {
                return;
            }

            _currentlyBusy = true;
            UpdateDisplays();
            ToggleDisplays(true);
        }

        private void HideMoreInfo()
        {
            if (!_currentlyBusy)
            {
                // A hide only runs after a show has set the flag, so _displays is always filled by
                // then.
                return;
            }

            _currentlyBusy = false;
            ToggleDisplays(false);
        }

        private void UpdateDisplays()
        {
            // includeInactive is left false, so only active children are found.
            _displays = GetComponentsInChildren<IPlayerHudMoreInfoDisplay>();
        }

        private void ToggleDisplays(bool toggledOn)
        {
            if (toggledOn)
            {
                foreach (var display in _displays)
                {
                    display?.ShowMoreInfo();
                }

                return;
            }

            foreach (var display in _displays)
            {
                display?.HideMoreInfo();
            }
        }
    }
}
