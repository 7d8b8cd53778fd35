/*
 * Passes urinal start and stop on to the PeePeeStream under the acting NPC. Inactive objects are
 * searched too, because the stream is hidden between uses, and actors without one are skipped.
 */
using Bralezo.Scripts.CharacterController.NPC;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters.Brain.Customer
{
    public class UrinalInteraction: MonoBehaviour
    {
        public void StartRender(NpcActor actor)
        {
            var peePeeStream = actor.GetComponentInChildren<PeePeeStream>(true);
            peePeeStream?.StartRender(actor);
        }
        
        public void StopRender(NpcActor actor)
        {
            var peePeeStream = actor.GetComponentInChildren<PeePeeStream>(true);
            peePeeStream?.StopRender(actor);
        }
    }
}
