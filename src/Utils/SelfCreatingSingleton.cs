using System;
using UnityEngine;

namespace Bralezo.Scripts.Utils
{
    /// <summary>
    /// A class with a singleton property for convenient access.
    /// The game object will persist across scenes until destroyed
    /// </summary>
    [Serializable]
    public abstract class SelfCreatingSingleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        /// <summary>
        /// Singleton access
        /// </summary>
        public static T Instance
        {
            get
            {
                // Lookup order: the cached instance, then any instance in the scene, and only then
                // a new object that persists across scenes.
                if (gs_Instance != null)
                {
                    return gs_Instance;
                }

                gs_Instance = FindAnyObjectByType(typeof(T)) as T;
                if (gs_Instance != null)
                {
                    return gs_Instance;
                }

                var go = new GameObject();
                gs_Instance = go.AddComponent<T>();
                go.name = typeof(T) + "_autoSpawned";
                DontDestroyOnLoad(go);

                return gs_Instance;
            }
        }
        private static T gs_Instance;

        void Awake()
        {
            if (gs_Instance == null)
            {
                gs_Instance = this as T;

                // Unparented first, because DontDestroyOnLoad works only on root objects.
                gameObject.transform.parent = null;

                DontDestroyOnLoad(gameObject);

                SingletonAwake();
            }
            else
            {
                // A second instance destroys its own object and skips SingletonAwake.
                if (gs_Instance != this)
                {
                    Destroy(gameObject);
                    return;
                }

                gameObject.transform.parent = null;
                DontDestroyOnLoad(gameObject);

                SingletonAwake();
            }
        }

        protected abstract void SingletonAwake();

        /// <summary>
        /// Call this if you wish to clear the singleton instance
        /// </summary>
        protected static void ResetSingleton()
        {
            gs_Instance = null;
        }

        /// <summary>
        /// Access this method if you have a static field of the singleton type and you wish to ensure your singleton is present in the current scene
        /// Accessing the static field does not clear it if the singleton is no longer present.
        /// </summary>
        public static void Spawn()
        {
            // Reading Instance is enough to find or create the singleton.
            _ = Instance;
        }
    }
}
