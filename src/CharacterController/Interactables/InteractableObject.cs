/*
 * A detectable object that hands interaction to the behaviours in _possibleActions, using only
 * those that implement IInteractableAction and skipping the rest. CanInteract builds a fresh
 * status and lets the actions fill it in order until one reports possible. It then refuses any
 * result while the actor holds an item. The start, update, stop and render calls go to every
 * action, not only the one that was possible. Detection is refused if any action refuses it.
 */
using Fusion;
using Bralezo.Scripts.CharacterController.Abilities.Interact;
using Bralezo.Scripts.CharacterController.Detectables;
using Bralezo.Scripts.Utils.Network;
using UnityEngine;

namespace Bralezo.Scripts.CharacterController.Interactables
{
    public class InteractableObject : NetworkBehaviour, IDetectableObject, ISpawnAware
    {
        [SerializeField]
        private InteractableType _interactableType;

        [SerializeField]
        private string _interactableObjectName;

        [SerializeField]
        private MonoBehaviour[] _possibleActions;

        /// <summary>
        /// Null arrays and null entries pass; it fails only on a non-null entry that is not an
        /// IInteractableAction.
        /// </summary>
        private bool AreInteractableActions(MonoBehaviour[] behaviours)
        {
            if (behaviours != null)
            {
                foreach (var behaviour in behaviours)
                {
                    if (behaviour != null && behaviour is not IInteractableAction)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public bool IsSpawned => IsValid;

        public NetworkBehaviourId NetworkBehaviourId => Id;

        public InteractableType InteractableType
        {
            get => _interactableType;

            set => _interactableType = value;
        }

        public bool CanBeDetectedBy(ActorController actor)
        {
            // One refusing action hides the whole object; with no actions the object is
            // detectable.
            foreach (var behavior in _possibleActions)
            {
                var action = behavior as IInteractableAction;
                if (action != null)
                {
                    if (!action.CanBeDetectedBy(actor))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public void UpdateDetectableObjectContextInfo(DetectableObjectContextInfo contextInfo)
        {
            // Only visibility and name are set, so the other fields keep the defaults Assign gave
            // them.
            contextInfo.IsVisible = true;
            contextInfo.DisplayName = _interactableObjectName;
        }

        public bool CanInteract(ActorController actor, out InteractableActionStatus status)
        {
            status = new InteractableActionStatus()
            {
                Actor = actor,
                Interactable = this,
            };

            // Actions are asked in array order and the loop stops at the first possible one, so
            // earlier entries win. If none is possible, the status holds whatever the last action
            // loaded; with no actions it stays impossible with no feedback.
            foreach (var behavior in _possibleActions)
            {
                if (behavior is IInteractableAction action)
                {
                    action.LoadActionStatus(status);
                    if (status.IsPossible)
                    {
                        break;
                    }
                }
            }

            // Holding an item overrides a possible result, and the earlier feedback is cleared so
            // only this message shows.
            if (status.IsPossible && actor.Inventory.IsHoldingItem)
            {
                status.IsPossible = false;
                status.FeedbackMessages.Clear();
                status.AddFeedback("Can't interact while holding an item.");
            }

            return status.IsPossible;
        }

        public void StartInteraction(ActorInteractAbility ability)
        {
            foreach (var behavior in _possibleActions)
            {
                if (behavior is IInteractableAction action)
                {
                    ability.Actor.Debug.Log(ability, $"StartInteraction: {action}");
                    action.StartInteraction(ability);
                }
            }
        }

        public void UpdateInteraction(ActorInteractAbility ability)
        {
            foreach (var behavior in _possibleActions)
            {
                if (behavior is IInteractableAction action)
                {
                    action.UpdateInteraction(ability);
                }
            }
        }

        public void StopInteraction(ActorInteractAbility ability)
        {
            foreach (var behavior in _possibleActions)
            {
                if (behavior is IInteractableAction action)
                {
                    ability.Actor.Debug.Log(ability, $"StopInteraction: {action}");
                    action.StopInteraction(ability);
                }
            }
        }

        public void StartInteractionRender(ActorInteractAbility ability)
        {
            foreach (var behavior in _possibleActions)
            {
                if (behavior is IInteractableAction action)
                {
                    ability.Actor.Debug.Log(ability, $"StartInteractionRender: {action}");
                    action.StartInteractionRender(ability);
                }
            }
        }

        /// <summary>
        /// Runs the render-side teardown for every action, matching StartInteractionRender, so
        /// setup done there is undone; for example, the lever rolls back its IK rules.
        /// </summary>
        public void StopInteractionRender(ActorInteractAbility ability)
        {
            foreach (var behavior in _possibleActions)
            {
                if (behavior is IInteractableAction action)
                {
                    ability.Actor.Debug.Log(ability, $"StopInteractionRender: {action}");
                    action.StopInteractionRender(ability);
                }
            }
        }
    }
}
