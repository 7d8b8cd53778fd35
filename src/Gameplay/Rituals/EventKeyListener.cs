using Fusion;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace Bralezo.Scripts.Gameplay.Rituals
{
    /// <summary>
    /// Invokes _onUnlocked at most once per instance after the configured event is published. The
    /// unlock flag is networked, so every client sees it.
    /// </summary>
    public class EventKeyListener : NetworkBehaviour, IAfterSpawned
    {
        [FormerlySerializedAs("_eventKey")]
        [SerializeField] private NetworkedEventConfig _networkedEvent;
        [Tooltip("When enabled, the unlock event is only invoked on the client with state authority.")]
        [SerializeField] private bool _onlyRunOnStateAuthority;
        [SerializeField] private UnityEvent _onUnlocked;
        
        [Networked, OnChangedRender(nameof(OnEventKeyIsUnlockedChanged))]
        private bool _eventKeyIsUnlocked { get; set; }

        /// <summary>
        /// Prevents a second invoke, since both Unlock and the change callback reach
        /// TryApplyUnlockLocally on the state authority.
        /// </summary>
        private bool _unlockAppliedLocally;
        private NetworkedEventPublisher _networkedEventPublisher;

        /// <summary>
        /// Called b Fusion once the object is spawned
        /// This is when we can subscribe to events
        /// </summary>
        public void AfterSpawned()
        {
            _networkedEventPublisher = GameManager.NetworkedEvents;
            
            if (_networkedEventPublisher != null)
            {
                _networkedEventPublisher.OnEventPublished += OnTriggerEventKey;
            }

            // Handles an unlock that was already set when this object spawned.
            TryApplyUnlockLocally();
        }


        private void OnDestroy()
        {
            if (_networkedEventPublisher != null)
            {
                _networkedEventPublisher.OnEventPublished -= OnTriggerEventKey;
            }

            _networkedEventPublisher = null;
        }

        /// <summary>
        /// Called locally when the OnEventPublished event is triggered
        /// </summary>
        private void OnTriggerEventKey(NetworkedEventConfig eventConfig)
        {
            // Every listener receives all published events, and only its own key unlocks it.
            if (eventConfig != null && MatchesKey(eventConfig))
            {
                Unlock();
            }
        }

        private void OnEventKeyIsUnlockedChanged()
        {
            TryApplyUnlockLocally();
        }

        /// <summary>
        /// Runs the unlock logic right when the local property changes.
        /// Also triggered when subscribing if the unlock state is already set.
        /// </summary>
        private void TryApplyUnlockLocally()
        {
            if (_eventKeyIsUnlocked == false || _unlockAppliedLocally)
            {
                return;
            }
            
            // With this option set, other clients never invoke _onUnlocked and their applied flag
            // stays false.
            if (_onlyRunOnStateAuthority && HasStateAuthority == false)
            {
                return;
            }

            _unlockAppliedLocally = true;
            _onUnlocked?.Invoke();
        }

        /// <summary>
        /// Checks whether the given event is this listener's event key
        /// </summary>
        public bool MatchesKey(NetworkedEventConfig networkedEvent)
        {
            // An unassigned key never matches, not even a null argument.
            return _networkedEvent != null && _networkedEvent == networkedEvent;
        }

        /// <summary>
        /// Triggers Unlock event
        /// </summary>
        public void Unlock()
        {
            // Only the state authority writes the networked flag; other clients unlock when the
            // change replicates to them.
            if (!HasStateAuthority)
            {
                return;
            }
            _eventKeyIsUnlocked = true;
            // Applied here at once; the applied flag then makes the change callback return early.
            TryApplyUnlockLocally();
        }
    }
}
