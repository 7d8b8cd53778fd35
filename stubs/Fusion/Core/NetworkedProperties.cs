// Stand-in for the state Fusion's weaver builds from [Networked] properties (working: the properties are plain
// auto-properties, so their values are the state; this finds them by reflection (cached per type), gives get-only
// collection properties their store at spawn, takes snapshots, and calls the [OnChangedRender] methods of the
// properties that changed since the last render with a buffer that holds the values from before).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Fusion
{
    internal sealed class NetworkedProperty
    {
        public string Name;
        public PropertyInfo Property;
        public FieldInfo BackingField;
        public bool IsCollection;
        public bool IsRef;
        public int Capacity;
        public MethodInfo OnChanged;
        public bool OnChangedTakesBuffer;
    }

    internal static class NetworkedProperties
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Dictionary<Type, NetworkedProperty[]> s_byType = new Dictionary<Type, NetworkedProperty[]>();

        public static NetworkedProperty[] Of(Type type)
        {
            if (s_byType.TryGetValue(type, out NetworkedProperty[] found))
            {
                return found;
            }

            var list = new List<NetworkedProperty>();
            for (Type current = type; current != null && current != typeof(NetworkBehaviour); current = current.BaseType)
            {
                foreach (PropertyInfo property in current.GetProperties(Flags))
                {
                    if (!property.IsDefined(typeof(NetworkedAttribute), true) || property.GetIndexParameters().Length > 0 ||
                        list.Any(p => p.Name == property.Name))
                    {
                        continue;
                    }

                    Type propertyType = property.PropertyType;
                    var networked = new NetworkedProperty
                    {
                        Name = property.Name,
                        Property = property,
                        BackingField = current.GetField($"<{property.Name}>k__BackingField", Flags),
                        IsRef = propertyType.IsByRef,
                        IsCollection = typeof(INetworkCollection).IsAssignableFrom(propertyType),
                        Capacity = property.GetCustomAttribute<CapacityAttribute>(true)?.Length ?? 1
                    };

                    string onChanged = property.GetCustomAttribute<OnChangedRenderAttribute>(true)?.MethodName;
                    if (onChanged != null)
                    {
                        networked.OnChanged = FindMethod(type, onChanged);
                        if (networked.OnChanged == null)
                        {
                            Debug.LogError($"[OnChangedRender] of {type.Name}.{property.Name}: no method '{onChanged}'.");
                        }
                        else
                        {
                            networked.OnChangedTakesBuffer = networked.OnChanged.GetParameters().Length == 1;
                        }
                    }

                    list.Add(networked);
                }
            }

            found = list.ToArray();
            s_byType[type] = found;
            return found;
        }

        private static MethodInfo FindMethod(Type type, string name)
        {
            for (Type current = type; current != null; current = current.BaseType)
            {
                MethodInfo method = current.GetMethods(Flags).FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1);
                if (method != null)
                {
                    return method;
                }
            }

            return null;
        }

        /// <summary>
        /// Gives each get-only collection property that has no store yet a new one of its [Capacity].
        /// </summary>
        public static void CreateStorage(NetworkBehaviour behaviour)
        {
            foreach (NetworkedProperty property in Of(behaviour.GetType()))
            {
                if (!property.IsCollection || property.BackingField == null)
                {
                    continue;
                }

                object current = property.BackingField.GetValue(behaviour);
                if (!HasStore(current))
                {
                    // The collection's store is created here by reflection at spawn, sized by
                    // [Capacity] (1 when the attribute is missing); in Fusion the weaver reserves
                    // that room in the behaviour's network state instead.
                    object store = Activator.CreateInstance(property.BackingField.FieldType, BindingFlags.Instance | BindingFlags.NonPublic, null,
                        new object[] { property.Capacity }, null);
                    property.BackingField.SetValue(behaviour, store);
                }
            }
        }

        private static bool HasStore(object collection)
        {
            FieldInfo field = collection.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic).FirstOrDefault();
            return field?.GetValue(collection) != null;
        }

        /// <summary>
        /// The values of the behaviour's networked properties now (a collection as a copy of its items).
        /// </summary>
        public static object[] Snapshot(NetworkBehaviour behaviour)
        {
            NetworkedProperty[] properties = Of(behaviour.GetType());
            var values = new object[properties.Length];
            for (int i = 0; i < properties.Length; i++)
            {
                values[i] = Read(behaviour, properties[i]);
            }

            return values;
        }

        private static object Read(NetworkBehaviour behaviour, NetworkedProperty property)
        {
            try
            {
                if (property.IsRef)
                {
                    return behaviour.ReadRefValue(property.Name);
                }

                // Values are read through the property's getter from its C# backing store; in
                // Fusion the weaver makes a [Networked] property read from the runner's network
                // state buffer instead.
                object value = property.Property.GetValue(behaviour);
                return value is INetworkCollection collection ? collection.SnapshotItems() : value;
            }
            catch (TargetInvocationException)
            {
                return null;
            }
        }

        public static bool AreEqual(object a, object b)
        {
            if (a is object[] left && b is object[] right)
            {
                if (left.Length != right.Length)
                {
                    return false;
                }

                for (int i = 0; i < left.Length; i++)
                {
                    if (!Equals(left[i], right[i]))
                    {
                        return false;
                    }
                }

                return true;
            }

            return Equals(a, b);
        }

        /// <summary>
        /// Calls the [OnChangedRender] method of every property whose value differs from the previous snapshot,
        /// with the previous values as the buffer; returns the new snapshot.
        /// </summary>
        public static object[] DetectChanges(NetworkBehaviour behaviour, object[] previous)
        {
            object[] current = Snapshot(behaviour);
            if (previous == null)
            {
                return current;
            }

            NetworkedProperty[] properties = Of(behaviour.GetType());
            var called = new HashSet<MethodInfo>();
            for (int i = 0; i < properties.Length; i++)
            {
                NetworkedProperty property = properties[i];
                if (property.OnChanged == null || AreEqual(previous[i], current[i]))
                {
                    continue;
                }

                // One call per method and render, as Fusion does when several properties share it.
                if (!called.Add(property.OnChanged))
                {
                    continue;
                }

                object[] args = property.OnChangedTakesBuffer ? new object[] { new NetworkBehaviourBuffer(behaviour.GetType(), previous) } : Array.Empty<object>();
                try
                {
                    property.OnChanged.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, args, null);
                }
                catch (Exception e)
                {
                    Debug.LogException(e, behaviour);
                }
            }

            return current;
        }

        public static int IndexOf(Type type, string name) => Array.FindIndex(Of(type), p => p.Name == name);
    }

    /// <summary>
    /// The networked state of a behaviour at some moment (here: the values before a change).
    /// </summary>
    public readonly struct NetworkBehaviourBuffer
    {
        private readonly Type _type;
        private readonly object[] _values;

        internal NetworkBehaviourBuffer(Type type, object[] values)
        {
            _type = type;
            _values = values;
        }

        internal T Read<T>(string property)
        {
            if (_values == null)
            {
                throw new InvalidOperationException("The buffer holds no state.");
            }

            int index = NetworkedProperties.IndexOf(_type, property);
            if (index < 0)
            {
                throw new ArgumentException($"{_type.Name} has no [Networked] property '{property}'.");
            }

            return _values[index] is T value ? value : default;
        }
    }
}
