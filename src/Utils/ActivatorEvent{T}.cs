/*
 * Tracks an activation that carries a target value and exposes Active and Inactive handles for
 * listeners to subscribe to. Activate stores the target and notifies Active. Deactivate notifies
 * Inactive and then clears the target. Each handle reads the current target and whether its own
 * state holds through delegates into the outer instance, so subscribing with invokeImmediately
 * calls back at once when that state already holds.
 */
using System;

namespace Bralezo.Scripts.Utils
{
    public class ActivatorEvent<T>
    {
        public readonly ActivatorEventReference Active;
        public readonly ActivatorEventReference Inactive;

        public bool IsActivated { get; private set; }

        T _target;

        public ActivatorEvent()
        {
            Active = new ActivatorEventReference(() => _target, () => IsActivated);
            Inactive = new ActivatorEventReference(() => _target, () => !IsActivated);
        }

        public void Activate(T target)
        {
            // A second Activate without a Deactivate in between throws instead of replacing the
            // target.
            if (IsActivated)
                throw new NotSupportedException($"ActivatorEvent has already been triggered with {_target}");

            IsActivated = true;
            _target = target;
            Active.Send();
        }

        public void Deactivate()
        {
            if (!IsActivated)
                return;

            IsActivated = false;
            Inactive.Send();
            // Cleared only after Send, so Inactive listeners still receive the target that was
            // active.
            _target = default;
        }

        public class ActivatorEventReference
        {
            readonly Func<T> _targetSupplier;
            readonly Func<bool> _statusSupplier;
            event Action<T> _listeners;
            readonly ActionWrapper<T> _actionWrappers = new();

            internal ActivatorEventReference(Func<T> targetSupplier, Func<bool> statusSupplier)
            {
                _targetSupplier = targetSupplier;
                _statusSupplier = statusSupplier;
            }

            public void ExecuteOnce(Action callback)
            {
                Subscribe(SingleShotWrapper, true);

                void SingleShotWrapper(T value)
                {
                    // Removes itself before calling, so the callback runs at most once: either
                    // immediately when the state already holds, or on the next Send.
                    _listeners -= SingleShotWrapper;
                    callback?.Invoke();
                }
            }
            
            public void ExecuteOnce(Action<T> callback)
            {
                Subscribe(SingleShotWrapper, true);

                void SingleShotWrapper(T value)
                {
                    _listeners -= SingleShotWrapper;
                    callback?.Invoke(value);
                }
            }

            public void Subscribe(Action callback, bool invokeImmediately = true)
            {
                Subscribe(_actionWrappers.Get(callback), invokeImmediately);
            }

            public void Subscribe(Action<T> callback, bool invokeImmediately = true)
            {
                // Removing first stops a delegate from being added twice, so repeated Subscribe
                // calls with the same callback leave a single entry.
                _listeners -= callback;
                _listeners += callback;

                if (invokeImmediately && _statusSupplier())
                    callback?.Invoke(_targetSupplier());
            }

            public void Unsubscribe(Action callback)
            {
                Unsubscribe(_actionWrappers.Remove(callback));
            }

            public void Unsubscribe(Action<T> callback)
            {
                _listeners -= callback;
            }

            internal void Send()
            {
                _listeners?.Invoke(_targetSupplier());
            }
        }
    }
}
