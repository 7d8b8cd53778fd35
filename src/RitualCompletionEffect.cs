/*
 * Base for ritual completion visuals. Callers feed in progress through
 * UpdateRitualCompletionPercentage, then start and finish the effect, and finishing raises
 * Completed.
 */
using System;
using UnityEngine;

namespace Bralezo.Scripts
{
    public abstract class RitualCompletionEffect : MonoBehaviour
    {
        protected float _ritualCompletionPercentage;

        public event Action Completed;

        public virtual void UpdateRitualCompletionPercentage(float percentage)
        {
            _ritualCompletionPercentage = percentage;
        }

        /// <summary>
        /// Empty by default; subclasses supply the start behaviour.
        /// </summary>
        public virtual void StartRitualCompletionEffect()
        {
            
        }
        
        public virtual void CompleteRitualCompletionEffect()
        {
            Completed?.Invoke();
        }
    }
}
