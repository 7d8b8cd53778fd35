/*
 * A state machine for NPC behaviour states that hands every state the same customer, which each
 * state needs before it can reach its Actor.
 */
using Fusion.Addons.FSM;
using Bralezo.Scripts.Gameplay.Characters.Roles;

namespace Bralezo.Scripts.Gameplay.Characters.Brain.Common
{
    public class NpcBehaviourMachine : StateMachine<NpcBehaviourState>
    {
        public NpcBehaviourMachine(string name, Roles.Customer customer, params NpcBehaviourState[] states) : base(name, states)
        {
            foreach (var state in states)
            {
                state.Customer = customer;
            }
        }
    }
}
