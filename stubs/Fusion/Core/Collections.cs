// Stand-in for Photon Fusion's networked collections (working: NetworkArray, NetworkDictionary and
// NetworkLinkedList are structs over a shared store of the [Capacity] size, so copies see the same data as
// Fusion's buffer-backed ones do; the runner gives a spawned behaviour's get-only [Networked] collection property
// its store. NetworkString<_N> holds a string of at most N characters. SerializableDictionary holds the entries a
// data asset gives it).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Fusion
{
    /// <summary>
    /// Lets the runner copy a collection's contents for change detection.
    /// </summary>
    internal interface INetworkCollection
    {
        object[] SnapshotItems();
    }

    internal static class NetworkCollectionErrors
    {
        public static InvalidOperationException NoStorage(string type) =>
            new InvalidOperationException($"This {type} has no storage: only a spawned NetworkBehaviour's get-only [Networked] property gets one.");
    }

    public struct NetworkArray<T> : IEnumerable<T>, INetworkCollection
    {
        private readonly T[] _items;

        internal NetworkArray(int capacity)
        {
            _items = new T[capacity];
        }

        public int Length => _items?.Length ?? 0;

        public T this[int index]
        {
            get => Get(index);
            set => Set(index, value);
        }

        public T Get(int index) => Items[index];

        public T Set(int index, T value)
        {
            Items[index] = value;
            return value;
        }

        private T[] Items => _items ?? throw NetworkCollectionErrors.NoStorage("NetworkArray");

        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)(_items ?? Array.Empty<T>())).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        object[] INetworkCollection.SnapshotItems() => _items?.Cast<object>().ToArray() ?? Array.Empty<object>();
    }

    public struct NetworkLinkedList<T> : IEnumerable<T>, INetworkCollection
    {
        private readonly Store _store;

        internal NetworkLinkedList(int capacity)
        {
            _store = new Store(capacity);
        }

        public int Count => _store?.Items.Count ?? 0;

        public void Add(T value)
        {
            List<T> items = Items;
            if (items.Count >= _store.Capacity)
            {
                throw new InvalidOperationException($"NetworkLinkedList is full (capacity {_store.Capacity}).");
            }

            items.Add(value);
        }

        public bool Remove(T value) => _store != null && _store.Items.Remove(value);

        public bool Contains(T value) => _store != null && _store.Items.Contains(value);

        public void Clear() => Items.Clear();

        private List<T> Items => _store?.Items ?? throw NetworkCollectionErrors.NoStorage("NetworkLinkedList");

        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)(_store?.Items.ToArray() ?? Array.Empty<T>())).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        object[] INetworkCollection.SnapshotItems() => _store?.Items.Cast<object>().ToArray() ?? Array.Empty<object>();

        private sealed class Store
        {
            public readonly List<T> Items = new List<T>();
            public readonly int Capacity;

            public Store(int capacity)
            {
                Capacity = capacity;
            }
        }
    }

    public struct NetworkDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>, INetworkCollection
    {
        private readonly Store _store;

        internal NetworkDictionary(int capacity)
        {
            _store = new Store(capacity);
        }

        public int Count => _store?.Items.Count ?? 0;

        public TValue this[TKey key]
        {
            get => Get(key);
            set => Set(key, value);
        }

        public TValue Get(TKey key)
        {
            if (!Items.TryGetValue(key, out TValue value))
            {
                throw new KeyNotFoundException($"Key not found: {key}");
            }

            return value;
        }

        public bool TryGet(TKey key, out TValue value)
        {
            value = default;
            return _store != null && _store.Items.TryGetValue(key, out value);
        }

        /// <summary>
        /// Adds the key or replaces its value.
        /// </summary>
        public TValue Set(TKey key, TValue value)
        {
            Dictionary<TKey, TValue> items = Items;
            if (!items.ContainsKey(key) && items.Count >= _store.Capacity)
            {
                throw new InvalidOperationException($"NetworkDictionary is full (capacity {_store.Capacity}).");
            }

            items[key] = value;
            return value;
        }

        /// <summary>
        /// Adds a new key; false when the key is already there or the dictionary is full.
        /// </summary>
        public bool Add(TKey key, TValue value)
        {
            Dictionary<TKey, TValue> items = Items;
            if (items.ContainsKey(key) || items.Count >= _store.Capacity)
            {
                return false;
            }

            items.Add(key, value);
            return true;
        }

        public bool Remove(TKey key) => _store != null && _store.Items.Remove(key);

        public bool ContainsKey(TKey key) => _store != null && _store.Items.ContainsKey(key);

        public void Clear() => Items.Clear();

        private Dictionary<TKey, TValue> Items => _store?.Items ?? throw NetworkCollectionErrors.NoStorage("NetworkDictionary");

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() =>
            ((IEnumerable<KeyValuePair<TKey, TValue>>)(_store?.Items.ToArray() ?? Array.Empty<KeyValuePair<TKey, TValue>>())).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        object[] INetworkCollection.SnapshotItems() => _store?.Items.Cast<object>().ToArray() ?? Array.Empty<object>();

        private sealed class Store
        {
            public readonly Dictionary<TKey, TValue> Items = new Dictionary<TKey, TValue>();
            public readonly int Capacity;

            public Store(int capacity)
            {
                Capacity = capacity;
            }
        }
    }

    /// <summary>
    /// The size types of NetworkString (_32 holds 32 characters).
    /// </summary>
    public interface IFixedStorage
    {
    }

    /// <summary>
    /// Only _32 is defined here, while Fusion also offers other sizes such as _16 and _64.
    /// </summary>
    public struct _32 : IFixedStorage
    {
    }

    /// <summary>
    /// A string of at most TSize characters (longer ones are cut), a value like Fusion's fixed buffer.
    /// </summary>
    [Serializable]
    public struct NetworkString<TSize> : IEquatable<NetworkString<TSize>> where TSize : unmanaged, IFixedStorage
    {
        /// <summary>
        /// The capacity here is parsed from the size type's name, so _32 gives 32, whereas Fusion
        /// takes it from the size type's fixed storage; a size type whose name is not an underscore
        /// and digits makes this static initializer throw on first use of the string type.
        /// </summary>
        private static readonly int s_capacity = int.Parse(typeof(TSize).Name.TrimStart('_'));

        [SerializeField] private string _value;

        public NetworkString(string value)
        {
            _value = value == null || value.Length <= s_capacity ? value : value.Substring(0, s_capacity);
        }

        public string Value
        {
            get => _value ?? string.Empty;
            set => this = new NetworkString<TSize>(value);
        }

        public bool Equals(NetworkString<TSize> other) => Value == other.Value;

        public override bool Equals(object obj) => obj is NetworkString<TSize> other && Equals(other);

        public override int GetHashCode() => Value.GetHashCode();

        public override string ToString() => Value;

        public static implicit operator NetworkString<TSize>(string value) => new NetworkString<TSize>(value);

        public static implicit operator string(NetworkString<TSize> value) => value.Value;

        public static bool operator ==(NetworkString<TSize> a, NetworkString<TSize> b) => a.Equals(b);

        public static bool operator !=(NetworkString<TSize> a, NetworkString<TSize> b) => !a.Equals(b);
    }

    /// <summary>
    /// A dictionary a data asset can hold: {"Entries": [{"Key": ..., "Value": ...}]}.
    /// </summary>
    [Serializable]
    public class SerializableDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
    {
        [Serializable]
        public struct Entry
        {
            public TKey Key;
            public TValue Value;
        }

        public Entry[] Entries = Array.Empty<Entry>();

        public int Count => Entries?.Length ?? 0;

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() =>
            (Entries ?? Array.Empty<Entry>()).Select(e => new KeyValuePair<TKey, TValue>(e.Key, e.Value)).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Fusion.Internal
{
    // Types the Fusion weaver's generated surrogates name; they carry no behaviour here.
    public struct MetaConstant2
    {
    }

    public struct MetaConstant16
    {
    }

    public struct ElementReaderWriterUnmanaged<T, TMeta>
    {
    }

    [Serializable]
    public abstract class UnitySurrogateBase
    {
    }

    [Serializable]
    public abstract class UnityArraySurrogate<T, TReaderWriter> : UnitySurrogateBase
    {
        public abstract T[] DataProperty { get; set; }
    }

    [Serializable]
    public abstract class UnityLinkedListSurrogate<T, TReaderWriter> : UnitySurrogateBase
    {
        public abstract T[] DataProperty { get; set; }
    }
}
