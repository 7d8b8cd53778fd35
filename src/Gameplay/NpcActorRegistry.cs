/*
 * Keeps the list of live NPC actors and raises NpcAdded after each Register and NpcRemoved after
 * each Unregister.
 */
using System;
using System.Collections.Generic;
using Bralezo.Scripts.CharacterController.NPC;

namespace Bralezo.Scripts.Gameplay
{
    public class NpcActorRegistry
    {
        public List<NpcActor> Actors { get; } = new List<NpcActor>();
        
        public event Action<NpcActor> NpcAdded;
        public event Action<NpcActor> NpcRemoved;

        public void Register(NpcActor actor)
        {
            // There is no duplicate check, so registering an actor twice lists it twice.
            this.Actors.Add(actor); 
            this.NpcAdded?.Invoke(actor);
        }

        public void Unregister(NpcActor actor)
        {
            this.Actors.Remove(actor);
            // NpcRemoved fires even when the actor was not in the list.
            this.NpcRemoved?.Invoke(actor);
        }
    }
}
