/*
 * Keeps the first instance alive across scene loads and destroys any later duplicate, so a single
 * music object survives returning to the menu.
 */
using UnityEngine;

namespace Bralezo.Scripts.Menus.MainMenu
{
    [DisallowMultipleComponent]
    public class PersistentMusic : MonoBehaviour
    {
        private static PersistentMusic _instance;

        /// <summary>
        /// Clears the static before scenes load, so a stale reference is not carried over when
        /// domain reload is skipped in the editor.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetInstance()
        {
            _instance = null;
        }

        private void Awake()
        {
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }

            _instance = this;
            DontDestroyOnLoad(gameObject);
        }

        private void OnDestroy()
        {
            if (_instance == this)
                _instance = null;
        }
    }
}
