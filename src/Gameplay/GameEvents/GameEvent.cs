/*
 * Base type for pooled events dispatched through the GameEventPublisher singleton. Publish hands
 * the event to the publisher and then calls Release on it. When no publisher exists, it does
 * neither. GetFromPool hands out pooled instances and can claim them first.
 */
using System;
using System.Linq.Expressions;
using Bralezo.Scripts.Utils.Pool;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.GameEvents
{
    [Serializable]
    public class GameEvent : PoolableObject, IEquatable<GameEvent>, IDisposable
    {
        public bool Equals(GameEvent other)
        {
            // Equality is decided by the == operator, not by comparing event data.
            return this == other;
        }

        public virtual void Publish()
        {
            // Goes through the static Publish, so the instance is released right after dispatch.
            Publish(this);
        }

        public override void ResetForPool() {}

        public virtual void PrepareForPublish() { }

        public void Dispose()
        {
            Release();
        }

        public static void Publish(GameEvent gameEvent)
        {
            if (GameEventPublisher.Instance != null)
            {
                GameEventPublisher.Instance.Publish(gameEvent);
                // Release comes after Publish returns, so every handler has already run by this
                // point.
                gameEvent.Release();
            }
        }

        public static void AddListener<T>(Action<T> eventHandler) where T : GameEvent
        {
            // Unlike RemoveListener, this has no null check, so listeners must be added only once
            // the publisher exists.
            GameEventPublisher.Instance.AddListener(eventHandler);
        }

        public static void RemoveListener<T>(Action<T> eventHandler) where T : GameEvent
        {
            if (GameEventPublisher.Instance != null)
            {
                GameEventPublisher.Instance.RemoveListener(eventHandler);
            }
        }

        public static T GetFromPool<T>() where T : GameEvent
        {
            return ObjectPools.GetItem<T>();
        }

        /// <summary>
        /// With claim set to true, Claim runs before the caller receives the item.
        /// </summary>
        public static T GetFromPool<T>(bool claim) where T : GameEvent
        {
            T item = ObjectPools.GetItem<T>();

            if (claim)
            {
                item.Claim();
            }

            return item;
        }
    }
    
    /// <summary>
    /// Extension for MonoBehaviours to implement Game Events in a standardized way.
    /// </summary>
    public abstract class GameEventHandler<T> : MonoBehaviour
    {
        protected GameEventHandler() { }
        
        protected abstract void HandleGameEvent(T gameEvent);
    }
}
