/*
 * On entering the dead state, the NPC is marked as having left its party, if it has one, and its
 * suspicion is switched off.
 */
using Bralezo.Scripts.CharacterController.NPC;

namespace Bralezo.Scripts.Gameplay.Characters.Brain.Common
{
    public class DeadNpcBehaviour : NpcDeadStateBehaviour
    {
        protected override void OnEnterState()
        {
            base.OnEnterState();

            NpcActor.Party?.SetMemberLeft(NpcActor, true);
            NpcActor.Suspicion.SetActive(false);
        }
    }
}
