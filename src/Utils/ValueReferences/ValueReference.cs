/*
 * A non-generic base lets code read, write and observe a value without knowing its type.
 * ValueReference<T> holds the serialized value and raises a private change event from Set only
 * when the new value differs, comparing floats with Mathf.Approximately and other types with
 * object.Equals. Parameterless handlers are passed through ActionWrapper's Get on subscribe and
 * its Remove on unsubscribe, and the result is what joins or leaves the typed event.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Bralezo.Scripts.Utils.ValueReferences
{
    public abstract class ValueReference
    {
        public abstract object RawValue { get; set; }
        public abstract Type ValueType { get; }

        public abstract void Subscribe(Action handler, bool invokeImmediately = false);
        public abstract void Unsubscribe(Action handler);

        public static bool AreEqual(object value, object otherValue)
        {
            if (value is float floatValue)
            {
                // The unboxing cast throws if otherValue is null or isn't a boxed float, such as a
                // boxed int.
                return Mathf.Approximately(floatValue, (float)otherValue);
            }

            return object.Equals(value, otherValue);
        }
    }

    [Serializable]
    public class ValueReference<T> : ValueReference, IReadonlyValueReference<T>
    {
        [SerializeField]
        private T _value;

        public override Type ValueType => typeof(T);

        public override object RawValue
        {
            get => Value;
            // A boxed value of the wrong type throws InvalidCastException; a matching one goes
            // through Set and can raise the event.
            set => Value = (T)value;
        }

        public T Value
        {
            get => _value;
            set => Set(value);
        }

        public ValueReference() { }

        public ValueReference(T value)
        {
            // Writes the field directly, so construction never raises the change event.
            _value = value;
        }

        private event Action<T> OnChanged;
        private readonly ActionWrapper<T> _actionWrappers = new();

        public bool Set(T value)
        {
            if (AreEqual(_value, value))
            {
                return false;
            }

            _value = value;
            OnChanged?.Invoke(_value);

            return true;
        }

        public override void Subscribe(Action handler, bool invokeImmediately = false)
        {
            Subscribe(_actionWrappers.Get(handler), invokeImmediately);
        }

        public override void Unsubscribe(Action handler)
        {
            Unsubscribe(_actionWrappers.Remove(handler));
        }

        public void Subscribe(Action<T> handler, bool invokeImmediately = false)
        {
            OnChanged += handler;
            if (invokeImmediately)
            {
                // Only the new handler receives the current value here; other subscribers aren't
                // notified.
                handler?.Invoke(_value);
            }
        }

        public override string ToString()
        {
            return _value?.ToString();
        }

        public void Unsubscribe(Action<T> handler)
        {
            OnChanged -= handler;
        }

        public static implicit operator T(ValueReference<T> wrapper)
        {
            // Reads the field directly, so a null wrapper throws NullReferenceException.
            return wrapper._value;
        }
    }
}
