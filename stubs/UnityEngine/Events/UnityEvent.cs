// Stand-in for UnityEngine.Events (working: events hold their runtime listeners and call them in order, after the
// calls wired in the inspector: an asset's "m_Calls", each a target object, a public method name and an optional
// "argument": the one value passed instead of the event's own, an asset's name for an object parameter).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] private List<Delegate> _listeners;
        [SerializeField] private List<PersistentCall> m_Calls = new List<PersistentCall>();

        private List<Delegate> Listeners => _listeners ?? (_listeners = new List<Delegate>());

        protected void Add(Delegate listener) => Listeners.Add(listener);

        protected void Remove(Delegate listener) => Listeners.Remove(listener);

        protected Delegate[] Snapshot() => Listeners.ToArray();

        protected void InvokePersistent(params object[] args)
        {
            foreach (PersistentCall call in m_Calls ?? new List<PersistentCall>())
            {
                call.Invoke(args);
            }
        }
    }

    [Serializable]
    public sealed class PersistentCall
    {
        public Object target;
        public string method;
        public string argument;

        /// <summary>
        /// Calls the method on the target, or on the first component of the target's object that has it.
        /// </summary>
        internal void Invoke(object[] args)
        {
            // Unity calls the method on the target object itself. Here a GameObject or Component
            // target is searched as its GameObject first and then each of that object's
            // components, and the first with a matching public method is called.
            GameObject owner = target is Component component ? component.gameObject : target as GameObject;
            IEnumerable<object> receivers = owner != null ? new object[] { owner }.Concat(owner.GetComponents<Component>()) : new object[] { target };
            foreach (object receiver in receivers)
            {
                int count = argument != null ? 1 : args.Length;
                MethodInfo found = receiver.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                    .FirstOrDefault(m => m.Name == method && (m.GetParameters().Length == count || m.GetParameters().Length == 0));
                if (found != null)
                {
                    ParameterInfo[] parameters = found.GetParameters();
                    object[] values = parameters.Length == 0 ? Array.Empty<object>()
                        : argument != null ? new[] { Convert(argument, parameters[0].ParameterType) } : args;
                    found.Invoke(receiver, values);
                    return;
                }
            }

            Debug.LogError($"UnityEvent: {target} has no public method '{method}'.");
        }

        private static object Convert(string value, Type type) =>
            type.IsEnum ? Enum.Parse(type, value)
            : typeof(Object).IsAssignableFrom(type) ? Resources.Load(value, type)
            : System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);

        public void RemoveListener(UnityAction call) => Remove(call);

        public void Invoke()
        {
            InvokePersistent();
            foreach (Delegate listener in Snapshot())
            {
                ((UnityAction)listener)();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);

        public void RemoveListener(UnityAction<T0> call) => Remove(call);

        public void Invoke(T0 arg0)
        {
            InvokePersistent(arg0);
            foreach (Delegate listener in Snapshot())
            {
                ((UnityAction<T0>)listener)(arg0);
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => Add(call);

        public void RemoveListener(UnityAction<T0, T1> call) => Remove(call);

        public void Invoke(T0 arg0, T1 arg1)
        {
            InvokePersistent(arg0, arg1);
            foreach (Delegate listener in Snapshot())
            {
                ((UnityAction<T0, T1>)listener)(arg0, arg1);
            }
        }
    }
}
