/*
 * Contract for one action an InteractableObject can run. LoadActionStatus reports whether the
 * action is possible, and the start, stop and update hooks do nothing by default. Only the label,
 * the status and StartInteractionRender must be implemented; detection is allowed by default.
 */
using Bralezo.Scripts.CharacterController.Abilities.Interact;
using Bralezo.Scripts.CharacterController.Detectables;

namespace Bralezo.Scripts.CharacterController.Interactables
{
    public interface IInteractableAction
    {
        string GetActionLabel(ActorInteractAbility ability, InteractableObject interactable);

        void LoadActionStatus(InteractableActionStatus status);

        bool CanBeDetectedBy(ActorController actor) => true;

        void StartInteraction(ActorInteractAbility ability)
        {
        }

        void StopInteraction(ActorInteractAbility ability)
        {
        }

        void UpdateInteraction(ActorInteractAbility ability)
        {
        }

        void StartInteractionRender(ActorInteractAbility ability);

        void StopInteractionRender(ActorInteractAbility ability)
        {
        }
    }
}
