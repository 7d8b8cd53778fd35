/*
 * A serializable set of three handler lists, one for each life state. Activate subscribes to an
 * actor's LifeStatus and fires the list for its current state. After that, each local change fires
 * the list for the new state, until Deactivate unsubscribes.
 */
using System;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.Utils.Network;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Health
{
    [Serializable]
    public class LifeStateListener
    {
        public NetworkContextEventHandlers<ActorController> OnAlive;
        public NetworkContextEventHandlers<ActorController> OnKnockedOut;
        public NetworkContextEventHandlers<ActorController> OnDead;
        
        private ActorController _actor;

        public void Activate(ActorController actor)
        {
            _actor = actor;
            
            _actor.LifeStatus.LifeStateChangedLocal += OnLifeStateChanged;

            // Fires at once, so the handlers also see the state the actor already has, not only
            // later changes.
            InvokeEvent(_actor.LifeStatus.LifeState);
        }

        public void Deactivate()
        {
            if (_actor == null) return;
            
            _actor.LifeStatus.LifeStateChangedLocal -= OnLifeStateChanged;
        }

        private void OnLifeStateChanged(LifeStateChangedData lifeStateChanged)
        {
            // Reads the status's current state instead of the event data; they agree, because the
            // status assigns LifeState before raising the event.
            InvokeEvent(_actor.LifeStatus.LifeState);
        }
        
        private void InvokeEvent(LifeState lifeState)
        {
            switch (lifeState)
            {
                case LifeState.Alive:
                    OnAlive?.Invoke(_actor, _actor);
                    break;
                
                case LifeState.Dead:
                    OnDead?.Invoke(_actor, _actor);
                    break;
                
                case LifeState.KnockedOut:
                    OnKnockedOut?.Invoke(_actor, _actor);
                    break;
            }
        }
    }
}
