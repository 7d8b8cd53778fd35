/*
 * Wraps Unity's CollectionPool so a pooled List, HashSet or Dictionary can be borrowed through a
 * static Get and handed back by disposing the wrapper, typically in a using block. Each wrapper
 * holds the borrowed collection in one field. Dispose releases it to the matching pool and nulls
 * that field, after which Data throws ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Pool;

namespace Bralezo.Scripts.Utils.Extensions
{
    
    /// <summary>
    /// A <c>using</c>-friendly handle for a pooled <see cref="List{T}"/>.
    /// Use when you need a temporary list for a single operation
    /// whose contents don't outlive the current method or scope.
    ///
    /// Example:
    /// <code>
    ///     using (PooledList&lt;Transform&gt; tempList = ListPool.Get&lt;Transform&gt;())
    ///     {
    ///         // do stuff with tempList.Data
    ///     }
    /// </code>
    /// </summary>
    public struct PooledList<T> : IDisposable
    {
        private List<T> _data;

        /// <summary>
        /// Data returns the pooled instance itself, so callers work on it directly and must not
        /// keep it past Dispose.
        /// </summary>
        public readonly List<T> Data => _data ?? throw new ObjectDisposedException(nameof(PooledList<T>));

        public PooledList(List<T> list) => _data = list;

        public void Dispose()
        {
            // Because these are structs, Dispose nulls only the field of the value it runs on;
            // copies keep their own reference.
            if (_data == null)
                return;

            CollectionPool<List<T>, T>.Release(_data);
            _data = null;
        }
    }

    public static class ListPool
    {
        /// <summary>
        /// Unity's CollectionPool clears collections on release, so a borrowed list starts empty.
        /// </summary>
        public static PooledList<T> Get<T>() => new PooledList<T>(CollectionPool<List<T>, T>.Get());
    }
    
    public static class HashSetPool
    {
        public static PooledHashSet<T> Get<T>() => new PooledHashSet<T>(CollectionPool<HashSet<T>, T>.Get());
    }
    
    public struct PooledHashSet<T> : IDisposable
    {
        private HashSet<T> _data;
        public readonly HashSet<T> Data => _data ?? throw new ObjectDisposedException(nameof(PooledHashSet<T>));

        public PooledHashSet(HashSet<T> hashset) => _data = hashset;

        public void Dispose()
        {
            if (_data == null)
                return;

            CollectionPool<HashSet<T>, T>.Release(_data);
            _data = null;
        }
    }
    
    public struct PooledDictionary<TKey, TValue> : IDisposable
    {
        private Dictionary<TKey, TValue> _data;

        public readonly Dictionary<TKey, TValue> Data =>
            _data ?? throw new ObjectDisposedException(nameof(Dictionary<TKey, TValue>));
		
        public PooledDictionary(Dictionary<TKey, TValue> dictionary)
            => _data = dictionary;
		
        public void Dispose()
        {
            if (_data == null)
                return;

            // Release uses the KeyValuePair item type, the same one DictionaryPool.Get uses, so
            // the dictionary returns to the pool it came from.
            CollectionPool<Dictionary<TKey, TValue>, KeyValuePair<TKey, TValue>>.Release(_data);
            _data = null;
        }
    }
	
    public static class DictionaryPool
    {
        public static PooledDictionary<TKey, TValue> Get<TKey, TValue>() =>
            new PooledDictionary<TKey, TValue>(CollectionPool<Dictionary<TKey, TValue>, KeyValuePair<TKey, TValue>>.Get());
    }
}
