/*
 * Shows the fire visual only when this trap has been asked to burn and the shared hallway-fire
 * setting is on, combining both flags in UpdateFireOnState. The setting also switches the listed
 * objects on or off directly. ActivateFire and the setting can change in any order, since each
 * stores its own flag and recomputes the visual.
 */
using Bralezo.Scripts.Gameplay;
using UnityEngine;

namespace Bralezo.Scripts
{
    public class RitualFireTrap : MonoBehaviour
    {
        [SerializeField]
        private GameObject[] _disableWhenNoFlamethrowers;

        [SerializeField]
        private GameObject _fireVisual;

        private bool _isToggled;
        private bool _wantsToBeEnabled;

        private void Awake() 
        {
            GameManager.Settings.SharedGameValues.ToggleHallwayFire.Subscribe(OnFireHallwayToggled);
        }

        private void OnDestroy() 
        {
            if(GameManager.HasInstance == false) { return; }

            GameManager.Settings.SharedGameValues.ToggleHallwayFire.Unsubscribe(OnFireHallwayToggled);
        }

        private void OnFireHallwayToggled(bool toggled) 
        {
            _isToggled = toggled;
            foreach (GameObject light in _disableWhenNoFlamethrowers)
                light.SetActive(toggled);

            UpdateFireOnState();
        }

        internal void ActivateFire(bool enabled) 
        {
            _wantsToBeEnabled = enabled;
            UpdateFireOnState();
        }

        private void UpdateFireOnState() 
        {
            _fireVisual.SetActive(_wantsToBeEnabled && _isToggled);
        }
    }
}
