/*
 * Keeps a navigation panel's ReOpenWithLastSelected flag in step with whether the game is gamepad
 * controlled, and updates it on each ControlsChangedEvent while enabled.
 */
using Bralezo.Scripts.Gameplay;
using Bralezo.Scripts.Gameplay.GameEvents;
using Bralezo.Scripts.Utils;
using Bralezo.Scripts.Utils.UI;
using UnityEngine;

namespace Bralezo.Scripts.Input
{
    public class GamepadNavigationPanel : MonoBehaviour
    {
        [SerializeField] private NavigationPanel _panel;

        void OnEnable()
        {
            GameEvent.AddListener<ControlsChangedEvent>(OnControlSchemeChanged);

            // Called directly once so the flag is right from enable, before any scheme change is
            // published; the null default lets it run without an event.
            OnControlSchemeChanged();
        }
        void OnDisable()
        {
            GameEvent.RemoveListener<ControlsChangedEvent>(OnControlSchemeChanged);
        }

        private void OnControlSchemeChanged(ControlsChangedEvent controlsChanged = null)
        {
            // While no GameManager instance exists the flag is left unchanged.
            if (!SingletonMonoBehaviour<GameManager>.HasInstance)
                return;

            _panel.ReOpenWithLastSelected = GameManager.Input.IsGamepadControlled;
        }
    }
}
