/*
 * A state machine for the sub-states of one parent behaviour. The constructor points every
 * sub-state's ParentState at that parent, so their forwarded properties resolve.
 */
using Fusion.Addons.FSM;

namespace Bralezo.Scripts.Gameplay.Characters.Brain.Common
{
    public class NpcStateMachine<T> : StateMachine<NpcBehaviourState<T>> where T : NpcBehaviourState
    {
        public NpcStateMachine(string name, T parentState, params NpcBehaviourState<T>[] states) : base(name, states)
        {
            foreach (var state in states)
            {
                state.ParentState = parentState;
            }
        }
    }
}
