// Stand-in for GodspearP.BasicUtilities' Singleton<T> and SingletonScriptableObject<T> (working: a singleton
// component made on first use and kept across scenes; a settings asset loaded from Resources by its type name).
using UnityEngine;

namespace GodspearP.BasicUtilities
{
    public abstract class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T s_instance;

        /// <summary>
        /// The live instance: the one already awake, else one found in the loaded scenes, else a new object made
        /// for it (kept across scene loads).
        /// </summary>
        public static T Instance
        {
            get
            {
                if (s_instance != null)
                {
                    return s_instance;
                }

                T found = FindAnyObjectByType<T>();
                if (found != null)
                {
                    s_instance = found;
                    return s_instance;
                }

                // AddComponent runs Awake at once, which registers the instance and calls SingletonAwake.
                var gameObject = new GameObject(typeof(T).Name);
                T created = gameObject.AddComponent<T>();
                if (s_instance == null)
                {
                    s_instance = created;
                }

                return s_instance;
            }
        }

        /// <summary>
        /// Makes sure the instance exists.
        /// </summary>
        public static void Spawn()
        {
            _ = Instance;
        }

        private void Awake()
        {
            if (s_instance != null && s_instance != this)
            {
                // A second instance removes itself and is never set up.
                Destroy(gameObject);
                return;
            }

            s_instance = this as T;
            if (transform.parent == null)
            {
                DontDestroyOnLoad(gameObject);
            }

            SingletonAwake();
        }

        protected virtual void SingletonAwake()
        {
        }
    }

    public abstract class SingletonScriptableObject<T> : ScriptableObject where T : ScriptableObject
    {
        private static T s_instance;

        /// <summary>
        /// The asset at Resources/&lt;type name&gt;, loaded once.
        /// </summary>
        public static T Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = Resources.Load<T>(typeof(T).Name);
                    if (s_instance == null)
                    {
                        Debug.LogError($"SingletonScriptableObject: no asset '{typeof(T).Name}' was found in Resources.");
                    }
                }

                return s_instance;
            }
        }
    }
}
