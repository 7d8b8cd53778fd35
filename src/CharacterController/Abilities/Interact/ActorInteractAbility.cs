/*
 * Runs timed interactions with the interactable object the actor is looking at. A start is allowed
 * only when the looked-at object is a valid interactable that accepts the actor. Starting records
 * the object both locally and in a networked property, begins the interaction, and starts a timer
 * set to its interaction duration. Each status update forwards to the object until the timer runs
 * out; the ability then stops and ends the interaction. Render callbacks set animator parameters
 * and remember the object they started on, so the matching stop reaches the same one.
 */
using Fusion;
using Bralezo.Scripts.CharacterController.Detectables;
using Bralezo.Scripts.CharacterController.Interactables;
using Bralezo.Scripts.Gameplay;
using Bralezo.Scripts.Gameplay.UI.PlayerActions;
using Bralezo.Scripts.Utils.Extensions;
using UnityEngine;

namespace Bralezo.Scripts.CharacterController.Abilities.Interact
{
	/// <summary>
	/// Handles interactions with <see cref="InteractableObject"/>.
	/// </summary>
	public class ActorInteractAbility : InputActionActorAbility<ActorController>
	{
		[SerializeField]
		[Tooltip("Parameter to set when the ability is active.")]
		private AnimatorParameter _abilityParameter;

		[SerializeField]
		[Tooltip("Value to set when ability is active.")]
		private int _abilityParameterValue = 9;

		[SerializeField]
		[Tooltip("Parameter to set with the interactable animator id.")]
		private AnimatorParameter _interactableParameter;

		/// <summary>
		/// A reused event object; only its fields are updated before each publish.
		/// </summary>
		private readonly TryStartAbilityFailedEvent _abilityFailed = new();

		/// <summary>
		/// Latest status from CanInteract, kept between the context-info update and
		/// PrepareForDisplay, which adds its feedback messages.
		/// </summary>
		private InteractableActionStatus _actionStatus;

		[Networked]
		private InteractableObject NetworkedInteractable { get; set; }

		private InteractableObject _localActiveInteractable;

		/// <summary>
		/// Interactable this ability is currently interacting with.
		/// </summary>
		public InteractableObject ActiveInteractable => HasInputAuthority
			? _localActiveInteractable
			: NetworkedInteractable;

		/// <summary>
		/// The object whose render start ran, so the render stop targets it even if
		/// ActiveInteractable has since changed or become invalid.
		/// </summary>
		private InteractableObject _renderedInteractable;

		/// <summary>
		/// A plain field, not networked; it is set on start from the interactable type's duration.
		/// </summary>
		private TickTimer _localInteractionTimer;

		public override bool CanStartAbility()
		{
			return
				base.CanStartAbility() &&
				Actor.LookAt.DetectedObject.IsValidNetworkObject(out InteractableObject interactable) &&
				interactable.CanInteract(Actor, out _);
		}

		protected override void OnTryStartAbilityFailed()
		{
			// Show message only for local player
			if (Actor != GameManager.LocalPlayer)
			{
				return;
			}

			if (Actor.LookAt.DetectedObject.IsValidNetworkObject(out InteractableObject interactable))
			{
				_abilityFailed.Ability = this;
				_abilityFailed.DetectedObject = interactable;
				_abilityFailed.Publish();
			}
		}

		protected override void UpdateAbilityStatus()
		{
			if (IsAbilityActive)
			{
				// A timer that never started also stops the ability.
				if (_localInteractionTimer.ExpiredOrNotRunning(Runner))
				{
					StopAbility();
					return;
				}

				// Called on each status update while the timer is running.
				ActiveInteractable.UpdateInteraction(this);
			}
		}
		
		public override void UpdateActionContextInfo()
		{
			if (Actor.LookAt.DetectedObject.IsValidNetworkObject(out InteractableObject interactable))
			{
				// The base runs first; then its label is replaced by the action's label, or the
				// entry is hidden when no action applies.
				base.UpdateActionContextInfo();
				
				interactable.CanInteract(Actor, out _actionStatus);
				if (_actionStatus.Action != null)
				{
					ContextInfo.Label = _actionStatus.Action.GetActionLabel(this, interactable);
				}
				else
				{
					ContextInfo.DisplayStyle = PlayerActionContextInfoStyle.Hidden;
				}
				return;
			}
			ContextInfo.DisplayStyle = PlayerActionContextInfoStyle.Hidden;
		}

		public override void PrepareForDisplay(PlayerActionContextInfo actionInfo, DetectableObjectContextInfo detectableInfo)
		{
			base.PrepareForDisplay(actionInfo, detectableInfo);

			if (_actionStatus != null)
			{
				detectableInfo.ContextMessages.AddRange(_actionStatus.FeedbackMessages);
			}
		}

		protected override void OnAbilityStarted()
		{
			InteractWithCurrentTarget();
			// The duration comes from the object just stored by InteractWithCurrentTarget, so that
			// call must come first.
			_localInteractionTimer = TickTimer.CreateFromSeconds(Runner, ActiveInteractable.InteractableType.InteractionDuration);
		}

		private void InteractWithCurrentTarget()
		{
			// Re-checks the start conditions; if they fail, neither stored interactable is
			// updated.
			if (Actor.LookAt.DetectedObject.IsValidNetworkObject(out InteractableObject interactable) &&
				interactable.CanInteract(Actor, out _))
			{
				Actor.Debug.Log(this, $"Interacting with {interactable.name}", interactable);
				NetworkedInteractable = interactable;
				_localActiveInteractable = interactable;
				interactable.StartInteraction(this);
				return;
			}
		}

		protected override void OnAbilityStopped()
		{
			ActiveInteractable.StopInteraction(this);
		}

		protected override void OnAbilityStartedRender()
		{
			InteractableObject interactable = ActiveInteractable;

			// An invalid object skips all animator changes and leaves _renderedInteractable as it
			// was.
			if (!interactable.IsValidNetworkObject())
			{
				Actor.Debug.LogWarning(this, "ActiveInteractable is not valid", this);
				return;
			}

			_renderedInteractable = interactable;
			
			_abilityParameter.Set(Actor.Animator, _abilityParameterValue);
			_interactableParameter.Set(Actor.Animator, interactable.InteractableType.AnimatorParameterId);
			interactable.StartInteractionRender(this);
		}

		protected override void OnAbilityStoppedRender()
		{
			// Null-conditional because the render start may have returned before setting it.
			_renderedInteractable?.StopInteractionRender(this);
			_renderedInteractable = null;
			_abilityParameter.ResetToDefault(Actor.Animator);
			_interactableParameter.ResetToDefault(Actor.Animator);
		}
	}
}
