/*
 * Keeps one live instance of T in a static property. The first Awake claims it, and a later
 * duplicate logs a warning and destroys its own game object. Subclass setup belongs in OnAwake,
 * which runs only for the kept instance.
 */
using UnityEngine;

namespace Bralezo.Scripts.Utils
{
    public abstract class SingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour
    {
        public static T Instance { get; private set; }
        public static bool HasInstance { get; private set; }

        private void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Debug.LogWarning($"{typeof(T).Name} duplicate detected. Destroying the new one.");
                Destroy(gameObject);
                return;
            }

            Instance = this as T;
            HasInstance = true;

            OnAwake();
        }

        protected virtual void OnAwake()
        {
            // no-op
        }

        /// <summary>
        /// Overrides must call base, or Instance keeps pointing at a destroyed object.
        /// </summary>
        protected virtual void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
                HasInstance = false;
            }
        }
    }
}
