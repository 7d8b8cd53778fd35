using System;
using Fusion;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Health
{
    public class NetworkedHealth : NetworkBehaviour
    {
        public event Action<HealthChangedArgs> LocalHealthChanged;
        public event Action<HealthChangedArgs> LocalDied;
        public event Action<HealthChangedArgs> LocalRevived;

        [SerializeField] private int _maxHealth = 100;
        /// <summary>
        /// Stays within 0 to _maxHealth when set through RequestHealthChange.
        /// </summary>
        [Networked, OnChangedRender(nameof(OnHealthChangedRender))] private int Health { get; set; }
        
        public bool IsDead => Health <= 0;
        
        private int _localVisualHealth;
        
        public override void Spawned()
        {
            if (HasStateAuthority)
            {
                Health = _maxHealth;
            }
            
            // Raises events from the current value so effects start correct on spawn.
            HealthChanged(Health);
        }

        public void RequestDamage(int damageAmount)
        {
            RequestHealthChange(Health - damageAmount);
        }
        
        public void RequestHeal(int healAmount)
        {
            RequestHealthChange(Health + healAmount);
        }

        public void RequestHealthChange(int newHealth)
        {
            // Ensure the health stays between a decided minimum and the maximum
            newHealth = Mathf.Clamp(newHealth, 0, _maxHealth);

            // Change health locally first so further changes run smoothly
            InvokeLocalEvents(Health, newHealth);

            // Only change networked health if we have authority on the server
            // Don't care if we didn't have authority as visuals are already updated locally.
            if (!HasInputAuthority && !HasStateAuthority)
                return;
            
            Health = newHealth;
        }

        private void InvokeLocalEvents(int previousHealth, int newHealth)
        {
            // Skipping an unchanged value stops the network change from repeating events already
            // raised by a local request.
            if (_localVisualHealth == newHealth)
                return; // we already called the visual events for this health

            _localVisualHealth = newHealth;
            
            HealthChangedArgs args = new HealthChangedArgs(previousHealth, newHealth);

            LocalHealthChanged?.Invoke(args);

            // Dies only when crossing from above zero and revives only when crossing back, so
            // damage at zero raises neither.
            if (newHealth <= 0 && previousHealth > 0)
            {
                LocalDied?.Invoke(args);
            }
            else if (previousHealth <= 0 && newHealth > 0)
            {
                LocalRevived?.Invoke(args);
            }
        }

        /// <summary>
        /// Uses the buffered previous value so observers see the true old health.
        /// </summary>
        private void OnHealthChangedRender(NetworkBehaviourBuffer previous)
        {
            int previousHealth = GetPropertyReader<int>(nameof(Health)).Read(previous);
            HealthChanged(previousHealth);
        }

        private void HealthChanged(int previousHealth)
        {
            InvokeLocalEvents(previousHealth, Health);
            _localVisualHealth = Health;
        }
    }
}
