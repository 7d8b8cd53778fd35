using QFSW.QC;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.DebugConsole
{
    /// <summary>
    /// Disables the debug console in release builds
    /// </summary>
    [RequireComponent(typeof(QuantumConsole))]
    public class QuantumConsoleDisabler : MonoBehaviour
    {
        private void Awake()
        {
            if (!BuildSettings.Current.EnableQuantumConsole)
            {
                // Destroys the whole GameObject rather than only this component, so the console
                // and everything on that object are removed.
                Destroy(gameObject);
            }
        }
    }
}
