/*
 * Keeps a list of observing NPCs for each suspicious object and announces every change through
 * OnObserversChanged. States register and unregister with AddObserver and RemoveObserver, and an
 * object's entry exists only while its list is non-empty. OnNpcRemoved drops NPCs that are removed
 * or stop being alive from every list. Remove discards an object's entry outright and publishes
 * SuspiciousObjectDestroyedEvent.
 */
using System;
using System.Collections.Generic;
using Bralezo.Scripts.CharacterController.NPC;
using Bralezo.Scripts.Gameplay.Characters.Brain.Suspicion.Brain;
using Bralezo.Scripts.Gameplay.GameEvents;
using Bralezo.Scripts.Gameplay.Health;
using Bralezo.Scripts.Utils.Extensions;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters.Brain.Suspicion
{
    public class SuspiciousObjectTracker : MonoBehaviour
    {
        /// <summary>
        /// Event payload; Observers is the tracker's own list, so it reflects later changes to that
        /// object's observers.
        /// </summary>
        public struct ObserverData
        {
            public readonly ISuspiciousObject SuspiciousObject;
            public readonly bool IsBeingObserved;
            public readonly IReadOnlyList<NpcActor> Observers;

            public ObserverData(ISuspiciousObject suspiciousObject, bool isBeingObserved, IReadOnlyList<NpcActor> observers)
            {
                SuspiciousObject = suspiciousObject;
                IsBeingObserved = isBeingObserved;
                Observers = observers;
            }
        }

        public event Action<ObserverData> OnObserversChanged;
        public IEnumerable<ISuspiciousObject> ObservedObjects => _observersByTarget.Keys;

        private readonly Dictionary<ISuspiciousObject, List<NpcActor>> _observersByTarget = new();
        private readonly List<ISuspiciousObject> _removalList = new();
        /// <summary>
        /// Shared empty list that TryGetObservers hands out for unknown targets, so callers get a
        /// non-null list.
        /// </summary>
        private static readonly List<NpcActor> EmptyObserverList = new();

        private void OnEnable()
        {
            GameEvent.AddListener<LifeStateChangedEvent>(OnLifeStateChanged);
            GameManager.NpcActors.NpcRemoved += OnNpcRemoved;
        }

        private void OnDisable()
        {
            GameManager.NpcActors.NpcRemoved -= OnNpcRemoved;
            GameEvent.RemoveListener<LifeStateChangedEvent>(OnLifeStateChanged);
        }

        private void OnLifeStateChanged(LifeStateChangedEvent lifeStateChanged)
        {
            // Any non-alive state counts as removal for NPC actors; other actors are ignored.
            if (lifeStateChanged.LifeState != LifeState.Alive)
            {
                if (lifeStateChanged.Actor is NpcActor npcActor)
                {
                    OnNpcRemoved(npcActor);
                }
            }
        }

        private void OnNpcRemoved(NpcActor actor)
        {
            // Emptied keys are collected and removed after the loop because a Dictionary cannot be
            // changed while it is being enumerated; the event fires first, with IsBeingObserved
            // false for objects left without observers.
            foreach (var keyValuePair in _observersByTarget)
            {
                var observers = keyValuePair.Value;
                if (observers.Remove(actor))
                {
                    bool isBeingObserved = observers.Count > 0;
                    OnObserversChanged?.Invoke(new ObserverData(keyValuePair.Key, isBeingObserved, observers));
                    if (!isBeingObserved)
                    {
                        _removalList.Add(keyValuePair.Key);
                    }
                }
            }

            foreach (var removalEntry in _removalList)
            {
                _observersByTarget.Remove(removalEntry);
            }

            // The removal list is reused across calls, so it is cleared for the next one.
            _removalList.Clear();
        }
        
        public void AddObserver(ISuspiciousObject target, NpcActor actor)
        {
            if (target == null)
                return;

            if (!_observersByTarget.TryGetValue(target, out var observers))
            {
                // The entry is created with the object's first observer.
                observers = new List<NpcActor>();
                _observersByTarget.Add(target, observers);
            }

            // The event fires only when AddUnique reports that the actor was added, so a repeated
            // registration raises nothing.
            if (observers.AddUnique(actor))
            {
                OnObserversChanged?.Invoke(new ObserverData(target, true, observers));
            }
        }

        public void RemoveObserver(ISuspiciousObject target, NpcActor actor)
        {
            if(target == null)
                return;
            
            if (_observersByTarget.TryGetValue(target, out var observers))
            {
                if (observers.Remove(actor))
                {
                    // The entry is dropped before the event, so handlers reading ObservedObjects
                    // no longer see it.
                    if (observers.Count == 0)
                    {
                        _observersByTarget.Remove(target);
                    }
                    OnObserversChanged?.Invoke(new ObserverData(target, observers.Count > 0, observers));
                }
            }
        }

        /// <summary>
        /// Remove the target from being suspicious to everyone.
        /// </summary>
        public void Remove(ISuspiciousObject target)
        {
            if (target == null)
                return;
            
            // The object's observers get no OnObserversChanged call here; listeners learn of the
            // removal through the published event.
            _observersByTarget.Remove(target);
            
            GameEvent.Publish(new SuspiciousObjectDestroyedEvent(target));
        }

        public bool TryGetObservers(ISuspiciousObject target, out IReadOnlyList<NpcActor> observers)
        {
            if (_observersByTarget.TryGetValue(target, out var observerList))
            {
                observers = observerList;
                return true;
            }

            observers = EmptyObserverList;
            return false;
        }
    }
}
