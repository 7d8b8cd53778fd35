using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Pool;
using Object = UnityEngine.Object;

namespace Bralezo.Scripts.Utils.Pool
{
    /// <summary>
    /// Contract for pooled items. Claim and Release count references, and ResetForPool runs when an
    /// item goes back.
    /// </summary>
    public interface IPoolableObject
    {
        PoolableObjectPool ObjectPool { set; }
        void Claim();
        void Release();
        void ResetForPool() { }
    }

    /// <summary>
    /// Runs very early so the instance exists before other Awake calls register pools.
    /// </summary>
    [DefaultExecutionOrder(-20000000)]
    public class ObjectPools : MonoBehaviour
    {
        private static ObjectPools _instance;

        /// <summary>
        /// Keyed by either a Type or a custom id, so the two kinds share one namespace.
        /// </summary>
        private readonly Dictionary<object, PoolableObjectPool> _poolsByType = new();

        private void Awake()
        {
            _instance = this;
        }

        private void OnDestroy()
        {
            // Pools are cleared with the instance, but the static reference still points to it
            // after destruction.
            _poolsByType.Clear();
        }

        public static T GetItem<T>() where T : IPoolableObject
        {
            return GetPool<T>().Get<T>();
        }
        
        /// <summary>
        /// Creates a new pool that always constructs with the provided object type.
        /// </summary>
        /// <param name="poolId">The poolId used to identify the pool.</param>
        /// <param name="constructor">Construction function for the pool</param>
        /// <typeparam name="T">Type returned from the constructor.</typeparam>
        /// <returns>Created pool.</returns>
        public static PoolableObjectPool RegisterPool<T>(object poolId, Func<IPoolableObject> constructor) where T : IPoolableObject
        {
            // A repeat registration keeps the first pool and ignores the new constructor.
            if (!_instance._poolsByType.TryGetValue(poolId, out var pool))
            {
                pool = new PoolableObjectPool(constructor);
                _instance._poolsByType.Add(poolId, pool);
            }

            return pool;
        }
        
        /// <summary>
        /// Creates a new pool that always constructs with the provided object type.
        /// </summary>
        /// <param name="constructor">Construction function for the pool</param>
        /// <typeparam name="T">Type returned from the constructor. Also serves as the pool's type id.</typeparam>
        /// <returns>Created pool.</returns>
        public static PoolableObjectPool RegisterPool<T>(Func<IPoolableObject> constructor) where T : IPoolableObject
        {
            var type = typeof(T);
            if (!_instance._poolsByType.TryGetValue(type, out var pool))
            {
                pool = new PoolableObjectPool(constructor);
                _instance._poolsByType.Add(type, pool);
            }

            return pool;
        }

        /// <summary>
        /// Gets the pool with the provided type.
        /// </summary>
        /// <typeparam name="T">Type of objects in the pool.</typeparam>
        /// <returns>The created pool.</returns>
        public static PoolableObjectPool GetPool<T>() where T : IPoolableObject
        {
            return GetPool<T>(typeof(T), true);
        }
        
        /// <summary>
        /// Gets the pool with the provided type.
        /// </summary>
        /// <param name="poolId">The poolId used to identify the pool.</param>
        /// <param name="autoCreate">Whether to automatically create the pool. This will create the pool
        /// with a new construction that constructs Ts.</param>
        /// <typeparam name="T">Type of objects in the pool.</typeparam>
        /// <returns>The created pool.</returns>
        public static PoolableObjectPool GetPool<T>(object poolId, bool autoCreate = false) where T : IPoolableObject
        {
            // Without autoCreate, an unknown id returns null.
            if (!_instance._poolsByType.TryGetValue(poolId, out var pool) && autoCreate)
            {
                // Auto-created pools build Ts with a parameterless constructor, which cannot
                // produce MonoBehaviours.
                pool = new PoolableObjectPool(() => Activator.CreateInstance<T>());
                _instance._poolsByType.Add(poolId, pool);
            }

            return pool;
        }
    }

    /// <summary>
    /// Reference-counted pooled object. A Release with no claims left sends it back to its pool.
    /// </summary>
    public abstract class PoolableObject : IPoolableObject
    {
        private int _claims;

        public PoolableObjectPool ObjectPool
        {
            protected get;
            set; //POOL, INTERNAL USE ONLY!
        }

        //Public methods

        /// <summary>
        /// Claim an item from the pool. This should be the only way an object is ever grabbed
        /// from the pool.
        /// </summary>
        public void Claim()
        {
            // The first Claim makes the count 1, so the item returns only on a Release made after
            // the count is back to zero.
            _claims++;
            OnClaim();
        }

        //Functions to override
        public abstract void ResetForPool();

        protected virtual void OnClaim()
        {
        }

        /// <summary>
        /// Releases this item from the pool. If no claims are remaining on the item, then
        /// it's automatically returned to the pool.
        /// </summary>
        public void Release()
        {
            // Each Release cancels one Claim. Only a Release at zero returns the item, e.g. two
            // claims need three releases.
            if (_claims > 0)
            {
                OnRelease();
                _claims--;
            }
            else
            {
                // Items created outside a pool have no pool and are left alone at zero.
                if (ObjectPool != null)
                {
                    ObjectPool.Release(this);
                }
            }
        }

        protected virtual void OnRelease()
        {
        }
    }

    /// <summary>
    /// Same counting rules as PoolableObject for components.
    /// </summary>
    public class PoolableObjectMonoBehaviour : MonoBehaviour, IPoolableObject
    {
        private int _claims;

        public PoolableObjectPool ObjectPool
        {
            protected get;
            set; //POOL, INTERNAL USE ONLY!
        }

        //Public methods

        /// <summary>
        /// Claim an item from the pool. This should be the only way an object is ever grabbed
        /// from the pool.
        /// </summary>
        public void Claim()
        {
            _claims++;
            OnClaim();
        }

        //Functions to override

        protected virtual void OnClaim()
        {
        }

        /// <summary>
        /// Releases this item from the pool. If no claims are remaining on the item, then
        /// it's automatically returned to the pool.
        /// </summary>
        public void Release()
        {
            if (_claims > 0)
            {
                OnRelease();
                _claims--;
            }
            else
            {
                if (ObjectPool != null)
                {
                    ObjectPool.Release(this);
                }
            }
        }

        protected virtual void OnRelease()
        {
        }

        public virtual void ResetForPool()
        {
        }
    }

    /// <summary>
    /// Thin wrapper over Unity's ObjectPool. It hands itself to each item on get and resets items
    /// on release.
    /// </summary>
    public class PoolableObjectPool
    {
        private ObjectPool<IPoolableObject> _pool;
        
        private int PoolSize => _pool.CountAll;
        private int ActiveSize => _pool.CountActive;
        private int InactiveSize => _pool.CountInactive;

        public PoolableObjectPool(Func<IPoolableObject> createFunc)
        {
            // Collection check is on, so releasing the same item twice throws. Default capacity is
            // 10, and items beyond 10000 inactive ones are dropped.
            _pool = new ObjectPool<IPoolableObject>(createFunc, OnGet, OnRelease, null, true, 10,
                10000);
        }

        private void OnGet(IPoolableObject item)
        {
            // Set on every get, so an item always releases to the pool that last gave it out.
            item.ObjectPool = this;
        }

        private void OnRelease(IPoolableObject item)
        {
            item.ResetForPool();
        }

        public T Get<T>()
        {
            // The cast throws if the pool's constructor makes a different type than T.
            return (T)_pool.Get();
        }

        public void Release(IPoolableObject item)
        {
            _pool.Release(item);
        }
    }
}
