/*
 * A trigger volume that flags every living, networked NPC entering it as Hunting if it has the
 * hunter trait, and Panicked otherwise.
 */
using Bralezo.Scripts.Gameplay.Characters.Roles;
using Bralezo.Scripts.Gameplay.Health;
using Bralezo.Scripts.Utils.Extensions;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters.Brain.Suspicion
{
    public class SuspiciousLocationTrigger : MonoBehaviour
    {
        private void OnTriggerEnter(Collider other)
        {
            var npc = other.GetComponentInParent<Bralezo.Scripts.CharacterController.NPC.NpcActor>();

            // Only NPCs in the Alive state react, and the flag is set again on every entry.
            if (npc.IsValidNetworkObject() && npc.LifeStatus.LifeState == LifeState.Alive)
            {
                if (npc.CustomerData.HasTrait<HunterTrait>())
                {
                    npc.SetFlag(NpcBehaviourFlags.Hunting);
                }
                else
                {
                    npc.SetFlag(NpcBehaviourFlags.Panicked);
                }
            }
        }
    }
}
