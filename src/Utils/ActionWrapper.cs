/*
 * Caches one Action<T> wrapper per parameterless Action, so subscribing and later unsubscribing
 * get the same wrapper object. Each wrapper ignores its argument and calls the original action.
 */
using System;
using System.Collections.Generic;

namespace Bralezo.Scripts.Utils
{
    public class ActionWrapper<T>
    {
        readonly Dictionary<Action, Action<T>> _wrappers = new();

        public Action<T> Get(Action action)
        {
            if (!_wrappers.TryGetValue(action, out var wrapper))
            {
                wrapper = _ => action();
                _wrappers.Add(action, wrapper);
            }

            return wrapper;
        }

        public Action<T> Remove(Action action)
        {
            if (_wrappers.Remove(action, out var wrapper))
                return wrapper;

            // An action that was never wrapped, or was already removed, yields null.
            return null;
        }
    }
}
