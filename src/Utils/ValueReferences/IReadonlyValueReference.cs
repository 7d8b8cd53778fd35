/*
 * Read-only value with its runtime Type and handler subscriptions. The out T makes it covariant.
 */
using System;

namespace Bralezo.Scripts.Utils.ValueReferences
{
    public interface IReadonlyValueReference<out T>
    {
        T Value { get; }
        
        Type ValueType { get; }

        void Subscribe(Action<T> handler, bool invokeImmediately = false);

        void Unsubscribe(Action<T> handler);
    }
}
