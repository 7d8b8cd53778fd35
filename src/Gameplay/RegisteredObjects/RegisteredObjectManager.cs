/*
 * Keeps one list of objects per group, raises an event on each add and remove, and answers lookups
 * filtered by type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using VInspector;

namespace Bralezo.Scripts.Gameplay.RegisteredObjects
{
    public class RegisteredObjectManager : MonoBehaviour
    {
        [ShowInInspector]
        [ReadOnly]
        private readonly Dictionary<RegisteredObjectGroup, List<UnityEngine.Object>> _registeredObjects = new();

        public Dictionary<RegisteredObjectGroup, List<UnityEngine.Object>> RegisteredObjects => _registeredObjects;

        public event Action<RegisteredObjectGroup, UnityEngine.Object> OnObjectAdded;
        public event Action<RegisteredObjectGroup, UnityEngine.Object> OnObjectRemoved;

        public void Register(RegisteredObjectGroup group, UnityEngine.Object target)
        {
            // A group's list is created on its first registration.
            if (!_registeredObjects.TryGetValue(group, out var list))
            {
                list = new List<UnityEngine.Object>();
                _registeredObjects[group] = list;
            }

            // Duplicates are allowed. Registering one object twice stores it twice, and
            // List.Remove drops only one copy per Unregister.
            list.Add(target);
            OnObjectAdded?.Invoke(group, target);
        }

        public void Unregister(RegisteredObjectGroup group, UnityEngine.Object target)
        {
            if (_registeredObjects.TryGetValue(group, out var list))
            {
                list.Remove(target);
            }
            
            // The removal event fires even when the group or object was never registered.
            OnObjectRemoved?.Invoke(group, target);
        }

        public T Get<T>(RegisteredObjectGroup group) where T : UnityEngine.Object
        {
            if (_registeredObjects.TryGetValue(group, out var list))
            {
                foreach (var target in list)
                {
                    // Returns the first match in registration order, or null when there is none.
                    if (target is T t)
                        return t;
                }
            }

            return default;
        }

        public int GetAll<T>(RegisteredObjectGroup group, List<T> items, bool addToList = false)
            where T : UnityEngine.Object
        {
            // The list is cleared by default. With addToList set to true, matches are appended
            // instead.
            if (!addToList)
                items.Clear();

            if (_registeredObjects.TryGetValue(group, out var list))
            {
                foreach (var obj in list)
                {
                    if (obj is T t)
                        items.Add(t);
                }
            }

            // Returns the list's total count, which with addToList includes earlier entries. For
            // example, 3 existing entries plus 2 matches gives 5.
            return items.Count;
        }
    }
}
