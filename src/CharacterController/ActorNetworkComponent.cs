/*
 * Gives networked actor parts their owning ActorController, found on Awake before the OnAwake hook
 * runs; the generic variant also exposes it as a derived type.
 */
using System;
using Fusion;

namespace Bralezo.Scripts.CharacterController
{
    public abstract class ActorNetworkComponent : NetworkBehaviour
    {
        [field: NonSerialized]
        public ActorController Actor { get; private set; }
        
        protected virtual void Awake()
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
    }

    public abstract class ActorNetworkComponent<T> : ActorNetworkComponent where T : ActorController
    {
        [field: NonSerialized]
        public new T Actor { get; private set; }
        
        protected override void AssignActor()
        {
            base.AssignActor();
            // Throws if the found actor is not a T; the base Actor is already set by then.
            Actor = (T)base.Actor;
        }
    }
}
