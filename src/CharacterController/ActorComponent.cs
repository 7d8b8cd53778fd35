/*
 * Base for behaviours that belong to an actor. Awake finds the nearest ActorController on this
 * object or its parents, then calls the OnAwake hook for subclasses. The generic variant also
 * exposes the actor as its concrete type.
 */
using UnityEngine;

namespace Bralezo.Scripts.CharacterController
{
    public class ActorComponent : MonoBehaviour
    {
        [field: System.NonSerialized] public ActorController Actor { get; private set; }

        private void Awake()
        {
            AssignActor();
            OnAwake();
        }

        protected virtual void AssignActor()
        {
            Actor = transform.GetComponentInParent<ActorController>();
        }

        protected virtual void OnAwake()
        {
            
        }

        /// <summary>
        /// Connects the actor's spawn and despawn events so this component is switched on and off
        /// with the actor.
        /// </summary>
        protected void EnableIfActorSpawned()
        {
            Actor.OnSpawned.Subscribe(_ => { enabled = true; }, true);
            Actor.OnDespawned.Subscribe(_ => { enabled = false; }, true);
        }
    }

    public abstract class ActorComponent<T> : ActorComponent where T : ActorController
    {
        [field: System.NonSerialized] public new T Actor { get; private set; }

        protected override void AssignActor()
        {
            base.AssignActor();
            Actor = (T) base.Actor;
        }
    }
}
