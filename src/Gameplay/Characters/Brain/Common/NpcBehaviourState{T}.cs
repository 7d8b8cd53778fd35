/*
 * A sub-state nested inside a parent NPC behaviour. Runner, Actor and Customer are forwarded
 * through ParentState, which must be set first. OnRenderStatusIdChanged is an empty hook for
 * overrides.
 */
using Fusion;
using Fusion.Addons.FSM;
using Bralezo.Scripts.CharacterController.NPC;
using Bralezo.Scripts.Gameplay.Characters.Roles;

namespace Bralezo.Scripts.Gameplay.Characters.Brain.Common
{
    [System.Serializable]
    public class NpcBehaviourState<T> : State<NpcBehaviourState<T>> where T : NpcBehaviourState
    {
        public T ParentState { get; set; }
        public NetworkRunner Runner => Actor.Runner;
        public NpcActor Actor => ParentState.Actor;
        public Roles.Customer Customer => ParentState.Customer;

        public virtual void OnRenderStatusIdChanged()
        {
        }
    }
}
