/*
 * Result of asking actions whether an actor can interact. ResetAction points the status at a new
 * action, marks it impossible and clears its feedback, so each action fills it in from a blank
 * state.
 */
using System.Collections.Generic;

namespace Bralezo.Scripts.CharacterController.Interactables
{
    public class InteractableActionStatus
    {
        public InteractableObject Interactable { get; set; }
        public ActorController Actor { get; set; }
        public IInteractableAction Action { get; set; }

        public bool IsPossible { get; set; }

        public List<string> FeedbackMessages { get; } = new List<string>();

        public void ResetAction(IInteractableAction action)
        {
            this.Action = action;
            IsPossible = false;
            FeedbackMessages.Clear();
        }

        public void AddFeedback(string message)
        {
            FeedbackMessages.Add(message);
        }
    }
}
