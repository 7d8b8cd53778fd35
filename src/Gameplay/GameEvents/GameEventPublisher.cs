using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Bralezo.Scripts.Utils;
using UnityEngine.Serialization;

namespace Bralezo.Scripts.Gameplay.GameEvents
{
    /// <summary>
    /// Message broker type event system.
    /// </summary>
    [UnityEngine.DefaultExecutionOrder(-20000000)]
    public class GameEventPublisher : SingletonMonoBehaviour<GameEventPublisher>
    {
        /// <summary>
        /// Wrappers are keyed by the original typed delegate so that RemoveListener&lt;T&gt; can
        /// find the exact wrapper it needs to unsubscribe.
        /// </summary>
        private readonly Dictionary<object, Action<GameEvent>> _typedHandlers = new ();
        
        private event Action<GameEvent> OnGameEvent;

        /// <summary>
        /// Adds an event handler to listen for this event.
        /// </summary>
        /// <param name="action">To be invoked when this event is published.</param>
        public void AddListener(Action<GameEvent> action)
        {
            // Removing before adding makes repeated calls idempotent, so the handler is never
            // invoked twice.
            OnGameEvent -= action; // Prevent double-subscribe
            OnGameEvent += action;
        }

        public void AddListener<T>(Action<T> action) where T : GameEvent
        {
            // Create or retrieve the boxed wrapper
            if (!_typedHandlers.TryGetValue(action, out var boxedAction))
            {
                boxedAction = CreateTypedHandler(action);
                _typedHandlers[action] = boxedAction;
            }

            // The same remove-then-add keeps a handler registered again under a typed listener to
            // a single subscription.
            OnGameEvent -= boxedAction;
            OnGameEvent += boxedAction;
        }
    
        /// <summary>
        /// Unsubscribes given listener from this event.
        /// </summary>
        /// <param name="action">Listener to remove.</param>
        public void RemoveListener(Action<GameEvent> action)
        {
            OnGameEvent -= action;
        }
        
        /// <summary>
        /// Unsubscribes given listener from this event.
        /// </summary>
        /// <param name="action">Listener to remove.</param>
        /// <typeparam name="T">Type of the event.</typeparam>
        public void RemoveListener<T>(Action<T> action) where T : GameEvent
        {
            // Typed handlers never added through AddListener<T> have no wrapper, so removal does
            // nothing.
            if (_typedHandlers.Remove(action, out var boxedAction))
            {
                OnGameEvent -= boxedAction;
            }
        }

        /// <summary>
        /// Dispatcher for game event message broker system.
        /// </summary>
        public void Publish(GameEvent content)
        {
            // PrepareForPublish runs once, before any listener sees the event.
            content.PrepareForPublish();
            OnGameEvent?.Invoke(content);
        }

        private Action<GameEvent> CreateTypedHandler<T>(Action<T> handler)
        {
            // Every typed handler receives every event and filters by runtime type, so a handler
            // for a base type also receives derived events.
            return gameEvent =>
            {
                if (gameEvent is T typedEvent)
                {
                    handler?.Invoke(typedEvent);
                }
            };
        }
    }
}
