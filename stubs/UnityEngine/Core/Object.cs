// Stand-in for UnityEngine.Object (working: identity, Unity's "== null" for destroyed objects, Destroy at
// the end of the frame, DontDestroyOnLoad, Find* by type and Instantiate that clones a hierarchy).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        private static int s_nextInstanceId;

        private readonly int _instanceId = ++s_nextInstanceId;
        private string _name = "";

        internal bool IsDestroyed;

        public string name
        {
            get => this is Component component && component.GameObjectOrNull != null ? component.GameObjectOrNull.name : _name;
            set
            {
                if (this is Component component && component.GameObjectOrNull != null)
                {
                    component.GameObjectOrNull.name = value;
                }
                else
                {
                    _name = value;
                }
            }
        }

        public int GetInstanceID() => _instanceId;

        public override int GetHashCode() => _instanceId;

        public override bool Equals(object other) => other is Object obj ? this == obj : other == null && IsDestroyed;

        public override string ToString() => $"{name} ({GetType().FullName})";

        private static bool IsNull(Object obj) => ReferenceEquals(obj, null) || obj.IsDestroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a);
            bool bNull = IsNull(b);
            if (aNull || bNull)
            {
                return aNull && bNull;
            }

            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object obj) => !IsNull(obj);

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (!IsNull(obj))
            {
                EngineLoop.ScheduleDestroy(obj, t);
            }
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!IsNull(obj))
            {
                EngineLoop.DestroyNow(obj);
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject gameObject = target as GameObject ?? (target as Component)?.gameObject;
            if (gameObject == null)
            {
                return;
            }

            if (gameObject.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }

            gameObject.SceneHandle = SceneManager.DontDestroyOnLoadHandle;
        }

        public static T FindAnyObjectByType<T>() where T : Object => FindAnyObjectByType<T>(FindObjectsInactive.Exclude);

        public static T FindAnyObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object =>
            (T)FindAnyObjectByType(typeof(T), findObjectsInactive);

        public static Object FindAnyObjectByType(Type type) => FindAnyObjectByType(type, FindObjectsInactive.Exclude);

        public static Object FindAnyObjectByType(Type type, FindObjectsInactive findObjectsInactive) =>
            FindAll(type, findObjectsInactive == FindObjectsInactive.Include).FirstOrDefault();

        /// <summary>
        /// These overloads take no FindObjectsSortMode and return objects in the order FindAll
        /// walks them. Unity's FindObjectsByType overloads require a sort mode and promise no order
        /// for FindObjectsSortMode.None.
        /// </summary>
        public static T[] FindObjectsByType<T>() where T : Object => FindObjectsByType<T>(FindObjectsInactive.Exclude);

        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive) where T : Object =>
            FindAll(typeof(T), findObjectsInactive == FindObjectsInactive.Include).Cast<T>().ToArray();

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object =>
            FindAll(typeof(T), includeInactive).Cast<T>().ToArray();

        /// <summary>
        /// Objects in loaded scenes (prefab assets are not in a scene), in creation order.
        /// </summary>
        private static IEnumerable<Object> FindAll(Type type, bool includeInactive)
        {
            foreach (GameObject gameObject in EngineLoop.GameObjects.ToList())
            {
                if (gameObject.IsDestroyed || (!includeInactive && !gameObject.activeInHierarchy))
                {
                    continue;
                }

                if (type.IsInstanceOfType(gameObject))
                {
                    yield return gameObject;
                    continue;
                }

                foreach (Component component in gameObject.Components)
                {
                    if (type.IsInstanceOfType(component))
                    {
                        yield return component;
                    }
                }
            }
        }

        public static T Instantiate<T>(T original) where T : Object => Cloner.Instantiate(original, null, false, default, default);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Cloner.Instantiate(original, parent, false, default, default);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            Cloner.Instantiate(original, null, true, position, rotation);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            Cloner.Instantiate(original, parent, true, position, rotation);
    }

    public enum FindObjectsInactive
    {
        Exclude,
        Include
    }
}
