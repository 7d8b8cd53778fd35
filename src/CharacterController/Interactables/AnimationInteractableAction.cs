/*
 * Plays an animator trigger or sets an animator bool when an actor interacts with the object, then
 * raises a network-context interaction event either at once or after a delay. Trigger mode takes
 * precedence over bool mode, and the UI label follows the mode: a fixed label for triggers, or one
 * of two labels chosen from the bool's live animator value. In bool mode the value to write next
 * is kept locally and can flip after each interaction, so repeated interactions alternate the
 * parameter. LoadActionStatus reports the action as possible only while this component is active
 * and enabled.
 */
namespace Bralezo.Scripts.CharacterController.Interactables {
    using System.Collections;
    using CharacterController.Abilities.Interact;
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.Serialization;
    using Utils.Network;

    [RequireComponent(typeof(Animator))]
    public class AnimationInteractableAction : MonoBehaviour, IInteractableAction {
        [SerializeField, Tooltip("Set an animator trigger parameter.")]
        private bool _useTriggerParameter = true;

        [SerializeField, Tooltip("Name of trigger parameter to set when interacting.")]
        private string _triggerParameter;

        [FormerlySerializedAs("_actionLabel")]
        [SerializeField, Tooltip("Label to show on the UI for this action.")]
        private string _triggerActionLabel;

        [SerializeField, Tooltip("Set an animator bool parameter.")]
        private bool _useBoolParameter;

        [SerializeField, Tooltip("Name of the bool parameter to set when interacting.")]
        private string _boolParameter;

        [SerializeField, Tooltip("Label to show on the UI when current bool value is true.")]
        private string _boolEnabledLabel;

        [SerializeField, Tooltip("Label to show on the UI when current bool value is false.")]
        private string _boolDisabledLabel;

        [SerializeField, Tooltip("Time before triggering interaction events.")]
        private float _interactionEventDelay;

        [SerializeField, Tooltip("Value to set the parameter to when interacting.")]
        private bool _boolValueToSet = true;

        [SerializeField, Tooltip("Should bool value be inverted after each interaction?")]
        private bool _toggleBoolValue = true;

        [FormerlySerializedAs("OnInteractEvent")]
        [SerializeField, Tooltip("Event to trigger alongside the animation to play.")]
        private NetworkContextEventHandlers<IInteractableAction> _onInteractEvent;

        [SerializeField, Tooltip("Optionally delegate the action status.")]
        private UnityEvent<InteractableActionStatus> _onLoadActionStatus;

        private Animator _animator;
        /// <summary>
        /// Value written on the next bool-mode interaction; seeded from _boolValueToSet in Awake
        /// and flipped after each write when toggling is on.
        /// </summary>
        private bool _nextBoolParameterValue;

        /// <summary>
        /// Read live from the animator, so the label reflects the parameter even if something else
        /// changed it.
        /// </summary>
        private bool CurrentBoolParameterValue => _animator.GetBool(_boolParameter);

        private void Awake() {
            _animator = GetComponent<Animator>();

            _nextBoolParameterValue = _boolValueToSet;
        }

        public string GetActionLabel(ActorInteractAbility ability, InteractableObject interactable) {
            if (_useTriggerParameter)
                return _triggerActionLabel;

            // Reached whenever trigger mode is off, so the label comes from the bool parameter.
            return CurrentBoolParameterValue ? _boolEnabledLabel : _boolDisabledLabel;
        }

        public void LoadActionStatus(InteractableActionStatus status) {
            // The status is reset for this action before possibility is set, and listeners run
            // last so they can override IsPossible.
            status.ResetAction(this);
            status.IsPossible = isActiveAndEnabled;
            _onLoadActionStatus?.Invoke(status);
        }

        public void StartInteractionRender(ActorInteractAbility interact) {
            if (_useTriggerParameter)
                _animator.SetTrigger(_triggerParameter);
            else if (_useBoolParameter) {
                // With _boolValueToSet true and toggling on, successive interactions write true,
                // false, true and so on.
                _animator.SetBool(_boolParameter, _nextBoolParameterValue);

                if (_toggleBoolValue)
                    _nextBoolParameterValue = !_nextBoolParameterValue;
            }
            
            // The interactable is read now and handed to the coroutine, so the delayed event gets
            // the object that was active when the interaction started.
            if (_interactionEventDelay > 0.0f) {
                StartCoroutine(DelayInteractionEvent(_interactionEventDelay, interact.ActiveInteractable));
            } else {
                _onInteractEvent?.Invoke(interact.ActiveInteractable, this);
            }
        }

        /// <summary>
        /// Waits in scaled game time, then raises the same event the undelayed path raises.
        /// </summary>
        private IEnumerator DelayInteractionEvent(float delay, InteractableObject owner) {
            yield return new WaitForSeconds(delay);
            _onInteractEvent?.Invoke(owner, this);
        }
    }
}
