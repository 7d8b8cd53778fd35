/*
 * Defines the logging interface that abilities and actors write to, with a fallback and a
 * network-component implementation. Ability overloads prefix the ability's type name and
 * activation sequence ID, and default the context object to the ability. Plain Log calls do
 * nothing, while warnings and errors go to the Unity console prefixed with the actor's name or
 * "unset". ActorDebugger installs itself on its actor when the actor is assigned.
 */
using Fusion;
using Bralezo.Scripts.CharacterController.Abilities;
using UnityEngine;

namespace Bralezo.Scripts.CharacterController.Debugging
{
    public interface IActorDebugger
    {
        void Log(ActorAbilityBase ability, object message, Object context = null) {}
        /// <summary>
        /// The default bodies route to the object overloads below, so an implementer that defines
        /// only those still gets formatted ability messages such as "SomeAbility [4] - message".
        /// </summary>
        void LogWarning(ActorAbilityBase ability, object message, Object context = null) => LogWarning($"{ability.GetType().Name} [{ability.NetworkedAbilityState.ActivationSequenceId}] - {message}", context ?? ability);
        void LogError(ActorAbilityBase ability, object message, Object context = null) => LogError($"{ability.GetType().Name} [{ability.NetworkedAbilityState.ActivationSequenceId}] - {message}", context ?? ability);
        
        void Log(object message, Object context = null) {}
        void LogWarning(object message, Object context = null) {}
        void LogError(object message, Object context = null) {}
    }
    
    /// <summary>
    /// Implements only the object warning and error overloads. The ability overloads come from the
    /// interface defaults and end up here.
    /// </summary>
    public class EmptyActorDebugger : IActorDebugger
    {
        public ActorController Actor { get; set; }
        
        private string ActorName
        {
            get
            {
                if (Actor != null)
                {
                    return Actor.name;
                }

                return "unset";
            }
        }
        
        public void LogWarning(object message, Object context = null)
        {
            Debug.LogWarning($"{ActorName} - {message}", context);
        }
        
        public void LogError(object message, Object context = null)
        {
            Debug.LogError($"{ActorName} - {message}", context);
        }
    }

    public class ActorDebugger : ActorNetworkComponent, IActorDebugger
    {
        private string ActorName
        {
            get
            {
                if (Actor != null)
                {
                    return Actor.name;
                }

                return "unset";
            }
        }
        
        protected override void AssignActor()
        {
            base.AssignActor();
            // Sets the actor's debugger to this component once the actor is known.
            Actor.Debug = this;
        }
        
        // Ability logs

        public void Log(ActorAbilityBase ability, object message, Object context = null) {}
        /// <summary>
        /// Same formatting as the interface defaults, written out as public members of the class.
        /// </summary>
        public void LogWarning(ActorAbilityBase ability, object message, Object context = null) => LogWarning($"{ability.GetType().Name} [{ability.NetworkedAbilityState.ActivationSequenceId}] - {message}", context ?? ability);
        public void LogError(ActorAbilityBase ability, object message, Object context = null) => LogError($"{ability.GetType().Name} [{ability.NetworkedAbilityState.ActivationSequenceId}] - {message}", context ?? ability);

        // Default logs

        public void Log(object message, Object context = null) {}

        public void LogWarning(object message, Object context = null)
        {
            Debug.LogWarning($"{ActorName} - {message}", context);
        }
        
        public void LogError(object message, Object context = null)
        {
            Debug.LogError($"{ActorName} - {message}", context);
        }
    }
}
