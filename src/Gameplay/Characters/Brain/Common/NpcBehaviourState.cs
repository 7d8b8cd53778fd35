/*
 * Base for NPC behaviour states. Actor is read through Customer, so Customer must be assigned
 * before Actor is used.
 */
using Fusion.Addons.FSM;
using Bralezo.Scripts.CharacterController.NPC;
using Bralezo.Scripts.Gameplay.Characters.Roles;

namespace Bralezo.Scripts.Gameplay.Characters.Brain.Common
{
    public class NpcBehaviourState : StateBehaviour<NpcBehaviourState>
    {
        public NpcActor Actor => Customer.Actor;
        public Roles.Customer Customer { get; set; }
    }
}
