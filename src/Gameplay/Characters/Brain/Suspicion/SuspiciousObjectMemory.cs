/*
 * Keeps the set of suspicious objects an NPC has already looked at, which the detector skips. It
 * forgets an object when a SuspiciousObjectDestroyedEvent names it, and only listens while
 * enabled.
 */
using System.Collections.Generic;
using Bralezo.Scripts.Gameplay.GameEvents;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters.Brain.Suspicion
{
    public class SuspiciousObjectMemory : MonoBehaviour
    {
        /// <summary>
        /// Being a set, it keeps a single entry when the same object is added twice.
        /// </summary>
        private readonly HashSet<ISuspiciousObject> _targets = new();

        private void OnEnable() =>
            GameEvent.AddListener<SuspiciousObjectDestroyedEvent>(OnSuspiciousObjectDestroyed);

        private void OnDisable() =>
            GameEvent.RemoveListener<SuspiciousObjectDestroyedEvent>(OnSuspiciousObjectDestroyed);

        private void OnSuspiciousObjectDestroyed(SuspiciousObjectDestroyedEvent destroyed)
        {
            _targets.Remove(destroyed.SuspiciousObject);
        }

        public void Add(ISuspiciousObject target)
        {
            _targets.Add(target);
        }

        public bool Contains(ISuspiciousObject target) => _targets.Contains(target);
    }
}
