/*
 * Tracks a value and its predecessor, latching a changed flag across Set calls until Get reads and
 * clears it. With a supplier, each Get first pulls a fresh value through Set.
 */
using System;
using Bralezo.Scripts.Utils.ValueReferences;

namespace Bralezo.Scripts.Utils
{
    public class ValueTracker<T>
    {
        public T PreviousValue { get; private set; }
        public T Value { get; private set; }

        private bool _wasChanged;
        private Func<T> _supplier;

        public ValueTracker() { }

        public ValueTracker(Func<T> supplier)
        {
            _supplier = supplier;
        }

        public void Set(T value, bool reset = false)
        {
            // The OR keeps the flag latched, so A to B and back to A between two Get calls still
            // reports a change.
            _wasChanged |= !ValueReference.AreEqual(value, Value);
            // With reset, the previous value becomes default instead of the old value.
            PreviousValue = reset ? default : Value;
            Value = value;
        }

        public bool Get(out T value)
        {
            if (_supplier != null)
            {
                Set(_supplier());
            }

            bool wasChanged = _wasChanged;
            _wasChanged = false;
            value = Value;

            return wasChanged;
        }

        public void Clear()
        {
            PreviousValue = default;
            Value = default;
            _wasChanged = false;
        }
    }
}
