// Stand-in for the Input System's ReadOnlyArray (working): a read-only view of an array, e.g. an action's bindings.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.InputSystem.Utilities
{
    public struct ReadOnlyArray<TValue> : IReadOnlyList<TValue>
    {
        private readonly TValue[] _array;

        internal ReadOnlyArray(TValue[] array)
        {
            _array = array;
        }

        public int Count => _array?.Length ?? 0;

        public TValue this[int index] =>
            index >= 0 && index < Count ? _array[index] : throw new ArgumentOutOfRangeException(nameof(index));

        public IEnumerator<TValue> GetEnumerator() => ((IEnumerable<TValue>)(_array ?? Array.Empty<TValue>())).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
