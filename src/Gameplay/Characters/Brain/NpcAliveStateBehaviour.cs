/*
 * Base for NPC alive states; if an ActorIk exists under the actor, entering turns it back on,
 * undoing the dead state switching it off.
 */
using Bralezo.Scripts.CharacterController;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters.Brain
{
    public abstract class NpcAliveStateBehaviour : NpcStateBehaviour
    {
        protected override void OnEnterStateRender()
        {
            var actorIk = NpcActor.GetComponentInChildren<ActorIk>();

            if (actorIk != null)
            {
                actorIk.enabled = true;
            }
        }
    }
}
