// Stand-in for the engine's serialization (working): which fields Unity serializes, and Instantiate, which
// clones an object or a whole hierarchy through those fields and points the clones' references at the
// cloned objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();

        void OnAfterDeserialize();
    }

    internal static class SerializedFields
    {
        private const int MaxDepth = 10;
        private static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();

        /// <summary>
        /// The fields Unity serializes: public or [SerializeField]/[SerializeReference] ones, those of base classes
        /// too, not static, readonly or [NonSerialized], of a type it can serialize.
        /// </summary>
        public static FieldInfo[] Of(Type type)
        {
            if (s_fields.TryGetValue(type, out FieldInfo[] fields))
            {
                return fields;
            }

            var found = new List<FieldInfo>();
            for (Type current = type; current != null && current != typeof(object); current = current.BaseType)
            {
                foreach (FieldInfo field in current.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool marked = field.IsDefined(typeof(SerializeField)) || field.IsDefined(typeof(SerializeReference));
                    if ((field.IsPublic || marked) && !field.IsInitOnly && !field.IsDefined(typeof(NonSerializedAttribute)) &&
                        (field.IsDefined(typeof(SerializeReference)) || IsSerializable(field.FieldType)))
                    {
                        found.Add(field);
                    }
                }
            }

            fields = found.ToArray();
            s_fields[type] = fields;
            return fields;
        }

        public static bool IsSerializable(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type))
            {
                return true;
            }

            Type element = ElementType(type);
            if (element != null)
            {
                return ElementType(element) == null && IsSerializable(element);
            }

            return type.IsDefined(typeof(SerializableAttribute), false) && !type.IsAbstract && !typeof(Delegate).IsAssignableFrom(type) &&
                   !(type.Namespace ?? "").StartsWith("System", StringComparison.Ordinal);
        }

        /// <summary>
        /// The element type of an array or a List, else null.
        /// </summary>
        public static Type ElementType(Type type)
        {
            if (type.IsArray)
            {
                return type.GetArrayRank() == 1 ? type.GetElementType() : null;
            }

            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
        }

        public static object CreateInstance(Type type) =>
            type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true)
                : RuntimeHelpers.GetUninitializedObject(type);

        public static void Copy(object source, object target, IDictionary<Object, Object> map, int depth = 0)
        {
            (source as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            foreach (FieldInfo field in Of(source.GetType()))
            {
                field.SetValue(target, CloneValue(field.GetValue(source), map, depth));
            }

            (target as ISerializationCallbackReceiver)?.OnAfterDeserialize();
        }

        private static object CloneValue(object value, IDictionary<Object, Object> map, int depth)
        {
            // A null value stays null in the clone here. Unity instead gives a null field of a
            // plain [Serializable] class type a new default instance, except under
            // [SerializeReference].
            if (value == null || depth > MaxDepth)
            {
                return null;
            }

            if (value is Object obj)
            {
                return map.TryGetValue(obj, out Object clone) ? clone : obj;
            }

            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string)
            {
                return value;
            }

            if (value is Array array)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(CloneValue(array.GetValue(i), map, depth + 1), i);
                }

                return copy;
            }

            if (value is IList list && ElementType(type) != null)
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (object item in list)
                {
                    copy.Add(CloneValue(item, map, depth + 1));
                }

                return copy;
            }

            // Each reference to one plain object is cloned on its own, so two fields that share an
            // instance get separate copies. Unity keeps such sharing for [SerializeReference]
            // fields.
            object instance = CreateInstance(type);
            Copy(value, instance, map, depth + 1);
            return instance;
        }
    }

    /// <summary>
    /// Instantiate: the clone is built as an asset (no messages), placed, then brought into the active scene,
    /// where its behaviours get Awake and OnEnable.
    /// </summary>
    internal static class Cloner
    {
        public static T Instantiate<T>(T original, Transform parent, bool hasPose, Vector3 position, Quaternion rotation) where T : Object
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }

            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject sourceRoot = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceRoot == null)
            {
                Object copy = (Object)SerializedFields.CreateInstance(original.GetType());
                SerializedFields.Copy(original, copy, map);
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject scriptableObject)
                {
                    EngineLoop.Created(scriptableObject);
                }

                return (T)copy;
            }

            var pairs = new List<(Component Source, Component Clone)>();
            GameObject root = CloneGameObject(sourceRoot, map, pairs);
            foreach ((Component source, Component clone) in pairs)
            {
                SerializedFields.Copy(source, clone, map);
            }

            root.name = sourceRoot.name + "(Clone)";
            if (parent != null)
            {
                root.transform.SetParent(parent, false);
            }

            if (hasPose)
            {
                root.transform.SetPositionAndRotation(position, rotation);
            }

            root.SceneHandle = SceneManager.GetActiveScene().handle;
            foreach (GameObject member in root.SelfAndDescendants(true).ToList())
            {
                member.IsAsset = false;
                EngineLoop.GameObjects.Add(member);
                foreach (Component component in member.Components)
                {
                    EngineLoop.Register(component);
                }
            }

            EngineLoop.RefreshActivation(root);
            return (T)map[original];
        }

        private static GameObject CloneGameObject(GameObject source, IDictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var clone = new GameObject(source.name, true) { layer = source.layer, tag = source.tag };
            clone.SetActive(source.activeSelf);
            clone.AddComponent(source.transform.GetType());
            map[source] = clone;
            foreach (Component component in source.Components)
            {
                Component copy = component is Transform ? clone.transform : (Component)SerializedFields.CreateInstance(component.GetType());
                if (!(component is Transform))
                {
                    clone.Attach(copy);
                }

                map[component] = copy;
                pairs.Add((component, copy));
            }

            foreach (Transform child in source.transform.Children)
            {
                CloneGameObject(child.gameObject, map, pairs).transform.SetParent(clone.transform, false);
            }

            return clone;
        }
    }
}
