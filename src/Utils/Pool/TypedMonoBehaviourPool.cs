/*
 * Keeps one Unity ObjectPool per concrete MonoBehaviour type, keyed by the runtime type of the
 * prefab passed to Register. Get and Release look up the pool by type and throw ArgumentException
 * for any type that was never registered, so Register must run first. New instances are cloned
 * from the prefab with no parent and start inactive. Releasing deactivates and unparents the
 * object, and items that implement IPooledMonoBehaviour are notified on get and on release.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Pool;

namespace Bralezo.Scripts.Utils.Pool
{
    public class TypedMonoBehaviourPool
    {
        private readonly Dictionary<Type, ObjectPool<MonoBehaviour>> _poolsByType = new();

        public T Get<T>() where T : MonoBehaviour
        {
            return GetPool(typeof(T)).Get() as T;
        }

        public void Release<T>(T component) where T : MonoBehaviour
        {
            // Uses the runtime type rather than T, so a subclass instance goes back to the pool
            // registered for that subclass.
            var pool = GetPool(component.GetType());
            pool.Release(component);
        }

        private ObjectPool<MonoBehaviour> GetPool(Type t)
        {
            if (_poolsByType.TryGetValue(t, out var pool))
            {
                return pool;
            }

            throw new ArgumentException(
                $"Pooled MonoBehaviour of {t} is not registered.");

        }

        public void Register<T>(T component) where T : MonoBehaviour
        {
            // Registering the same type again replaces its existing pool.
            _poolsByType[component.GetType()] =
                new ObjectPool<MonoBehaviour>(() =>
                    {
                        var instance = UnityEngine.Object.Instantiate(component, null);
                        instance.gameObject.SetActive(false);
                        return instance;
                    }, OnGet, OnRelease, null, true, 10,
                    10000);
        }

        private void OnGet(MonoBehaviour item)
        {
            if (item is IPooledMonoBehaviour poolable)
            {
                poolable.OnGetFromPool();
            }
        }

        private void OnRelease(MonoBehaviour item)
        {
            item.gameObject.SetActive(false);
            // Unparenting keeps pooled objects out of whatever hierarchy they were used in.
            item.transform.SetParent(null, false);

            if (item is IPooledMonoBehaviour poolable)
            {
                poolable.OnReleaseToPool();
            }
        }
    }
}
