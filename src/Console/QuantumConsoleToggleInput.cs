/*
 * Links the console's open and close events to the game's character input. Opening the console
 * disables character controls for this object, and closing it enables them again.
 */
using Bralezo.Scripts.Gameplay;
using QFSW.QC;
using UnityEngine;

namespace Bralezo.Scripts.Console
{
    public class QuantumConsoleToggleInput : MonoBehaviour
    {
        private void OnEnable()
        {
            QuantumConsole console = GetComponent<QuantumConsole>();
            console.OnActivate += OnActivate;
            console.OnDeactivate += OnDeactivate;
        }

        private void OnDisable()
        {
            QuantumConsole console = GetComponent<QuantumConsole>();
            console.OnActivate -= OnActivate;
            console.OnDeactivate -= OnDeactivate;
        }

        private void OnActivate()
        {
            GameManager.Input.DisableCharacterControls(gameObject);
        }

        private void OnDeactivate()
        {
            // Closing can happen when no GameManager instance exists; in that case nothing is
            // re-enabled.
            if (GameManager.Instance == null)
                return;

            GameManager.Input.EnableCharacterControls(gameObject);
        }
    }
}
