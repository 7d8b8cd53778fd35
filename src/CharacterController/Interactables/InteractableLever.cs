/*
 * A networked lever that acts either as a hold control or as a toggle, depending on whether the
 * active interactable's type matches _holdInteractableType. Simulation hooks act only when the
 * actor has state authority, and they write IsPulled through TrySetPulled. TrySetPulled writes
 * directly on the authority and otherwise sends an RPC to it. Each peer mirrors the value into the
 * animator and sound through SetPulledLocal, which ignores repeated values. Render hooks apply IK
 * rules and remember the acting actor, and LateUpdate uses that actor to turn the IK target.
 */
using System;
using System.Collections.Generic;
using Fusion;
using Bralezo.Scripts.Audio;
using Bralezo.Scripts.CharacterController.Abilities.Interact;
using Bralezo.Scripts.Utils.Extensions;
using UnityEngine;

namespace Bralezo.Scripts.CharacterController.Interactables
{
    public partial class InteractableLever : NetworkBehaviour, IInteractableAction
    {
        [SerializeField]
        private float _interactionDistance = 0.75f;

        [SerializeField]
        private float _disconnectDistance = 1.5f;

        [SerializeField]
        private InteractableType _holdInteractableType;

        [SerializeField]
        private List<ActorIkRule> _ikRules = new List<ActorIkRule>();

        [SerializeField]
        private Animator _animator;

        [SerializeField]
        private string _pulledParameterBool;

        [SerializeField, Tooltip("Shown if hold interactable.")]
        private string _holdPullLabel = "Pull";

        [SerializeField, Tooltip("Shown if not a hold interactable and lever is not pulled.")]
        private string _buttonPullLabel = "Pull";

        [SerializeField, Tooltip("Shown if not a hold interactable and lever is pulled.")]
        private string _buttonPushLabel = "Push";

        [SerializeField, Tooltip("Rotates along with the actor direction.")]
        private Transform _ikRotationTarget;

        [SerializeField]
        private BaseSoundEvent _leverSound;

        [SerializeField]
        private string _tooFarToInteract = "Move closer to interact.";

        [Networked, OnChangedRender(nameof(OnIsPulledChangedRender))]
        public bool IsPulled { get; private set; }

        [Networked]
        public bool IsInteractable { get; set; } = true;

        private int PulledParameter => Animator.StringToHash(_pulledParameterBool);

        /// <summary>
        /// The last value pushed to the animator, so repeated calls with the same state neither
        /// replay the sound nor set the bool again.
        /// </summary>
        private bool _isPulledLocal;

        private ActorController _actor;
        private bool _holdInteractionStarted;

        public override void Spawned()
        {
            // Applies the networked value once on spawn, so the animator matches a lever that is
            // already pulled when this peer spawns it.
            OnIsPulledChangedRender();
        }

        public string ActionLabel => "Pull";
        public event Action<bool> Interacted;

        public void LoadActionStatus(InteractableActionStatus status)
        {
            status.ResetAction(this);
            // Possible when interactable, unless the lever is pulled while a hold started locally.
            // For example, a pulled toggle lever stays possible so it can be pushed back.
            status.IsPossible = IsInteractable && (!IsPulled || !_holdInteractionStarted);

            // Distance is checked only when the action is otherwise possible. For example, at 0.9
            // units with _interactionDistance 0.75 it fails and adds the too-far message.
            if (status.IsPossible && Vector3.Distance(status.Actor.transform.position, transform.position) >
                _interactionDistance)
            {
                status.IsPossible = false;
                if (!string.IsNullOrEmpty(_tooFarToInteract))
                {
                    status.AddFeedback(_tooFarToInteract);
                }
            }
        }

        public string GetActionLabel(ActorInteractAbility ability, InteractableObject interactable)
        {
            if (interactable.InteractableType == _holdInteractableType)
            {
                return _holdPullLabel;
            }

            return IsPulled ? _buttonPushLabel : _buttonPullLabel;
        }

        public void UpdateInteraction(ActorInteractAbility ability)
        {
            // The leash is longer than the start range: with the defaults, 0.75 + 1.5 = 2.25 units
            // before the ability is stopped.
            if (Vector3.Distance(ability.Actor.transform.position, transform.position) >
                _interactionDistance + _disconnectDistance)
            {
                ability.Actor.Debug.Log(ability, "Actor moved too far away, stopping ability.");
                ability.TryStopAbility();
            }
        }

        public void StartInteraction(ActorInteractAbility ability)
        {
            if (!ability.Actor.HasStateAuthority || !IsInteractable)
            {
                return;
            }

            // A hold always pulls on start; a toggle pulls when released and pushes back (false)
            // when already pulled.
            var shouldInteract = IsHoldInteraction(ability) || !IsPulled;
            TrySetPulled(shouldInteract);
        }

        public void StopInteraction(ActorInteractAbility ability)
        {
            if (!ability.Actor.HasStateAuthority || !IsInteractable)
            {
                return;
            }

            // Toggle levers keep their state on release; only a hold lever returns to unpulled.
            if (!IsHoldInteraction(ability))
            {
                return;
            }

            TrySetPulled(false);
        }

        public void StartInteractionRender(ActorInteractAbility ability)
        {
            // Read by LoadActionStatus, ResetLeverState and StopInteractionRender to tell that a
            // hold is in progress.
            _holdInteractionStarted = IsHoldInteraction(ability);
            ability.Actor.ActorIk.Apply(_ikRules);
            _actor = ability.Actor;
        }

        public void StopInteractionRender(ActorInteractAbility ability)
        {
            if (_holdInteractionStarted)
            {
                _holdInteractionStarted = false;
            }

            ability.Actor.ActorIk.Rollback(_ikRules);
            _actor = null;
        }

        private bool IsHoldInteraction(ActorInteractAbility ability)
        {
            return ability.ActiveInteractable.InteractableType == _holdInteractableType;
        }

        private void LateUpdate()
        {
            if (_actor == null)
            {
                return;
            }

            _ikRotationTarget.up = Vector3.up;
            // Points the target from the actor toward itself, and skips the write when the change
            // is under the 0.001 squared threshold.
            var desiredForward = (_ikRotationTarget.position - _actor.transform.position).normalized;

            if ((desiredForward - _ikRotationTarget.forward).sqrMagnitude < 0.001f)
            {
                return;
            }

            _ikRotationTarget.forward = desiredForward;
        }

        public void ResetLeverState()
        {
            // Leaves the lever alone while an actor is still holding it; otherwise forces it
            // released.
            if (_actor != null && _holdInteractionStarted)
            {
                return;
            }

            TrySetPulled(false);
        }

        public void TrySetPulled(bool isPulled)
        {
            if (HasStateAuthority)
            {
                IsPulled = isPulled;
                // Interacted fires only where the state is written: here on the authority, or
                // inside the RPC on the authority's side.
                Interacted?.Invoke(isPulled);
            }
            else
            {
                RPC_SetPulled(isPulled);
            }

            // Also runs on the caller, so the animation and sound start before the networked
            // change comes back.
            SetPulledLocal(isPulled);
        }

        /// <summary>
        /// A peer without state authority asks the authority to write the pulled state.
        /// </summary>
        [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
        private void RPC_SetPulled(bool isPulled)
        {
            IsPulled = isPulled;
            Interacted?.Invoke(isPulled);
        }

        public void SetPulledLocal(bool isPulled)
        {
            if (_isPulledLocal == isPulled)
            {
                return;
            }

            _isPulledLocal = isPulled;

            _animator.SetBool(PulledParameter, isPulled);
            _leverSound.Play();
        }

        private void OnIsPulledChangedRender()
        {
            SetPulledLocal(IsPulled);
        }
    }
}
