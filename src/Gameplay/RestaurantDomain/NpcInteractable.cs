/*
 * Puts an NPC into this interactable's pose while it renders here: StartRender activates the
 * animation set and applies the IK rules, and StopRender undoes both. Listeners are notified on
 * each call.
 */
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.CharacterController.NPC;
using UnityEngine;
using UnityEngine.Events;

namespace Bralezo.Scripts.Gameplay.RestaurantDomain
{
    public class NpcInteractable : MonoBehaviour
    {
        [SerializeField] private AnimationSet _animationSet;
        [SerializeField] private ActorIkRule[] _ikRules;
        [Space]
        public UnityEvent<NpcActor> OnStartRender;
        public UnityEvent<NpcActor> OnStopRender;

        public void StartRender(NpcActor actor)
        {
            _animationSet.Activate(actor.Animator);
            actor.ActorIk.Apply(_ikRules);
            // Listeners run after the pose is applied, so they see the actor already set up.
            OnStartRender?.Invoke(actor);
        }

        public void StopRender(NpcActor actor)
        {
            // Stop reverses the start order: listeners first, while the pose is still active, then
            // the pose is undone.
            OnStopRender?.Invoke(actor);
            _animationSet.Deactivate(actor.Animator);
            actor.ActorIk.Rollback(_ikRules);
        }
    }
}
