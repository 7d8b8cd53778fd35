// Stand-in for GodspearP.BasicUtilities' EnumDictionary (working: a dictionary keyed by an enum that Unity can
// serialize). In an asset it is an object with a list of entries, e.g.
// {"_entries": [{"Key": "Menu", "Value": 0}, {"Key": "Game", "Value": 1}]}.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace GodspearP.BasicUtilities
{
    [Serializable]
    public class EnumDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>, ISerializationCallbackReceiver
        where TKey : struct, Enum
    {
        [Serializable]
        public class Entry
        {
            public TKey Key;
            public TValue Value;
        }

        [SerializeField] private List<Entry> _entries = new List<Entry>();

        private readonly Dictionary<TKey, TValue> _values = new Dictionary<TKey, TValue>();

        /// <summary>
        /// A missing key throws, as a Dictionary does.
        /// </summary>
        public TValue this[TKey key]
        {
            get => _values[key];
            set => _values[key] = value;
        }

        public bool TryGetValue(TKey key, out TValue value) => _values.TryGetValue(key, out value);

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => _values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void OnBeforeSerialize()
        {
            _entries = new List<Entry>();
            foreach (KeyValuePair<TKey, TValue> pair in _values)
            {
                _entries.Add(new Entry { Key = pair.Key, Value = pair.Value });
            }
        }

        public void OnAfterDeserialize()
        {
            _values.Clear();
            foreach (Entry entry in _entries ?? new List<Entry>())
            {
                if (entry != null)
                {
                    _values[entry.Key] = entry.Value;
                }
            }
        }
    }
}
