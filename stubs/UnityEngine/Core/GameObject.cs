// Stand-in for UnityEngine.GameObject (working: components, hierarchy lookups, SetActive with
// OnEnable/OnDisable, tags, layers, Find).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        private bool _activeSelf = true;

        /// <summary>
        /// The scene a root object belongs to; children take their root's.
        /// </summary>
        internal int SceneHandle;

        /// <summary>
        /// A prefab asset (loaded from Resources or made as one): it is in no scene and gets no messages.
        /// </summary>
        internal bool IsAsset;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, false)
        {
        }

        internal GameObject(string name, bool asset)
        {
            this.name = name;
            IsAsset = asset;
            transform = new Transform();
            Attach(transform);
            if (!asset)
            {
                SceneHandle = SceneManager.GetActiveScene().handle;
                EngineLoop.GameObjects.Add(this);
            }
        }

        public Transform transform { get; internal set; }

        public GameObject gameObject => this;

        /// <summary>
        /// The stub stores any int as the layer. Unity accepts only 0 to 31 and logs an error for
        /// any other value.
        /// </summary>
        public int layer { get; set; }

        /// <summary>
        /// The stub accepts any string as a tag. Unity throws when the tag is set to one that is
        /// not defined in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy => _activeSelf && !IsDestroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public Scene scene => IsAsset ? default : SceneManager.GetSceneByHandle(transform.root.gameObject.SceneHandle);

        public void SetActive(bool value)
        {
            if (_activeSelf == value)
            {
                return;
            }

            _activeSelf = value;
            EngineLoop.RefreshActivation(this);
        }

        public bool CompareTag(string tag) => this.tag == tag;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                return componentType.IsInstanceOfType(transform) ? transform : transform.ReplaceWith(componentType);
            }

            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type required in new[] { require.m_Type0, require.m_Type1 })
                {
                    if (required != null && !required.IsAbstract && GetComponent(required) == null)
                    {
                        AddComponent(required);
                    }
                }
            }

            var component = (Component)Activator.CreateInstance(componentType, true);
            Attach(component);
            if (!IsAsset)
            {
                EngineLoop.Register(component);
                EngineLoop.RefreshActivation(component);
            }

            return component;
        }

        internal void Attach(Component component)
        {
            component.GameObjectOrNull = this;
            Components.Add(component);
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type) => Components.FirstOrDefault(type.IsInstanceOfType);

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>() => Components.OfType<T>().ToArray();

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            results.AddRange(Components.OfType<T>());
        }

        public T GetComponentInChildren<T>(bool includeInactive = false) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);

        public Component GetComponentInChildren(Type type, bool includeInactive = false) =>
            SelfAndDescendants(includeInactive).SelectMany(go => go.Components).FirstOrDefault(type.IsInstanceOfType);

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            SelfAndDescendants(includeInactive).SelectMany(go => go.Components).OfType<T>().ToArray();

        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponentsInChildren<T>(includeInactive));
        }

        public T GetComponentInParent<T>(bool includeInactive = false) => (T)(object)GetComponentInParent(typeof(T), includeInactive);

        public Component GetComponentInParent(Type type, bool includeInactive = false) =>
            SelfAndAncestors(includeInactive).SelectMany(go => go.Components).FirstOrDefault(type.IsInstanceOfType);

        public T[] GetComponentsInParent<T>(bool includeInactive = false) =>
            SelfAndAncestors(includeInactive).SelectMany(go => go.Components).OfType<T>().ToArray();

        public void GetComponentsInParent<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponentsInParent<T>(includeInactive));
        }

        /// <summary>
        /// Depth first, the object itself first; inactive objects only when asked for.
        /// </summary>
        internal IEnumerable<GameObject> SelfAndDescendants(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy && !IsAsset)
            {
                yield break;
            }

            yield return this;
            foreach (Transform child in transform.Children.ToList())
            {
                foreach (GameObject descendant in child.gameObject.SelfAndDescendants(includeInactive))
                {
                    yield return descendant;
                }
            }
        }

        private IEnumerable<GameObject> SelfAndAncestors(bool includeInactive)
        {
            for (Transform current = transform; current != null; current = current.parent)
            {
                if (includeInactive || current.gameObject.activeInHierarchy || IsAsset)
                {
                    yield return current.gameObject;
                }
            }
        }

        public static GameObject Find(string name)
        {
            foreach (GameObject gameObject in EngineLoop.GameObjects)
            {
                if (gameObject.activeInHierarchy && gameObject.transform.parent == null)
                {
                    Transform found = name.Contains('/') ? gameObject.transform.FindPath(name, true) : null;
                    if (found != null)
                    {
                        return found.gameObject;
                    }
                }
            }

            return EngineLoop.GameObjects.FirstOrDefault(go => go.activeInHierarchy && go.name == name);
        }

        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            EngineLoop.GameObjects.Where(go => go.activeInHierarchy && go.tag == tag).ToArray();
    }
}
