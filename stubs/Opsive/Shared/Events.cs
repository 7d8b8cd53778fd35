// Stand-in for Opsive.Shared.Events.EventHandler (working: handlers registered on an object, or globally,
// under an event name are called by ExecuteEvent with the same name and argument types, in the order they
// were registered).
using System;
using System.Collections.Generic;

namespace Opsive.Shared.Events
{
    public static class EventHandler
    {
        private static readonly object s_global = new object();

        private static readonly Dictionary<object, Dictionary<string, List<Delegate>>> s_events =
            new Dictionary<object, Dictionary<string, List<Delegate>>>(ReferenceEqualityComparer.Instance);

        public static void RegisterEvent<T1>(object obj, string eventName, Action<T1> handler) => Register(obj, eventName, handler);

        public static void RegisterEvent<T1, T2>(object obj, string eventName, Action<T1, T2> handler) => Register(obj, eventName, handler);

        public static void RegisterEvent<T1, T2, T3>(object obj, string eventName, Action<T1, T2, T3> handler) => Register(obj, eventName, handler);

        public static void RegisterEvent<T1, T2, T3, T4, T5>(object obj, string eventName, Action<T1, T2, T3, T4, T5> handler) =>
            Register(obj, eventName, handler);

        public static void UnregisterEvent<T1>(object obj, string eventName, Action<T1> handler) => Unregister(obj, eventName, handler);

        public static void UnregisterEvent<T1, T2>(object obj, string eventName, Action<T1, T2> handler) => Unregister(obj, eventName, handler);

        public static void UnregisterEvent<T1, T2, T3>(object obj, string eventName, Action<T1, T2, T3> handler) =>
            Unregister(obj, eventName, handler);

        public static void UnregisterEvent<T1, T2, T3, T4, T5>(object obj, string eventName, Action<T1, T2, T3, T4, T5> handler) =>
            Unregister(obj, eventName, handler);

        public static void UnregisterEvent<T1>(string eventName, Action<T1> handler) => Unregister(s_global, eventName, handler);

        public static void UnregisterEvent<T1, T2>(string eventName, Action<T1, T2> handler) => Unregister(s_global, eventName, handler);

        public static void ExecuteEvent(object obj, string eventName)
        {
            foreach (Delegate handler in Handlers(obj, eventName))
            {
                (handler as Action)?.Invoke();
            }
        }

        public static void ExecuteEvent<T1>(object obj, string eventName, T1 arg1)
        {
            foreach (Delegate handler in Handlers(obj, eventName))
            {
                (handler as Action<T1>)?.Invoke(arg1);
            }
        }

        public static void ExecuteEvent<T1, T2>(object obj, string eventName, T1 arg1, T2 arg2)
        {
            foreach (Delegate handler in Handlers(obj, eventName))
            {
                (handler as Action<T1, T2>)?.Invoke(arg1, arg2);
            }
        }

        public static void ExecuteEvent<T1, T2, T3>(object obj, string eventName, T1 arg1, T2 arg2, T3 arg3)
        {
            foreach (Delegate handler in Handlers(obj, eventName))
            {
                (handler as Action<T1, T2, T3>)?.Invoke(arg1, arg2, arg3);
            }
        }

        public static void ExecuteEvent<T1, T2, T3, T4, T5>(object obj, string eventName, T1 arg1, T2 arg2, T3 arg3, T4 arg4, T5 arg5)
        {
            foreach (Delegate handler in Handlers(obj, eventName))
            {
                (handler as Action<T1, T2, T3, T4, T5>)?.Invoke(arg1, arg2, arg3, arg4, arg5);
            }
        }

        private static void Register(object obj, string eventName, Delegate handler)
        {
            if (!s_events.TryGetValue(obj, out Dictionary<string, List<Delegate>> events))
            {
                events = new Dictionary<string, List<Delegate>>();
                s_events[obj] = events;
            }

            if (!events.TryGetValue(eventName, out List<Delegate> handlers))
            {
                handlers = new List<Delegate>();
                events[eventName] = handlers;
            }

            handlers.Add(handler);
        }

        private static void Unregister(object obj, string eventName, Delegate handler)
        {
            if (s_events.TryGetValue(obj, out Dictionary<string, List<Delegate>> events) &&
                events.TryGetValue(eventName, out List<Delegate> handlers))
            {
                handlers.Remove(handler);
            }
        }

        // A copy, so a handler may register or unregister while the event runs.
        private static Delegate[] Handlers(object obj, string eventName) =>
            obj != null && s_events.TryGetValue(obj, out Dictionary<string, List<Delegate>> events) &&
            events.TryGetValue(eventName, out List<Delegate> handlers)
                ? handlers.ToArray()
                : Array.Empty<Delegate>();
    }
}
