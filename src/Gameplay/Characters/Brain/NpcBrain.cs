/*
 * Network component that owns an NPC's alive/dead state machine and picks the state from the
 * actor's life status each tick. CollectStateMachines must run before FixedUpdateNetwork, because
 * it points both states' Brain at this component and builds the machine that the tick uses.
 */
using System.Collections.Generic;
using Fusion.Addons.FSM;
using Bralezo.Scripts.CharacterController.NPC;
using Bralezo.Scripts.Gameplay.Health;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters.Brain
{
    public class NpcBrain : Fusion.NetworkBehaviour, IStateMachineOwner
    {
        [SerializeField]
        private NpcActor _npcActor;

        [SerializeField]
        private NpcAliveStateBehaviour _aliveState;

        [SerializeField]
        private NpcDeadStateBehaviour _deadState;

        private StateMachine<NpcStateBehaviour> _brain;

        public NpcActor NpcActor => _npcActor;

        public override void Spawned()
        {
            name = $"{NpcActor.name} - {base.name}";
        }

        public void CollectStateMachines(List<IStateMachine> stateMachines)
        {
            _aliveState.Brain = this;
            _deadState.Brain = this;
            _brain = new StateMachine<NpcStateBehaviour>("NpcBrain", _aliveState, _deadState);
            stateMachines.Add(_brain);
        }

        public override void FixedUpdateNetwork()
        {
            // The two conditions are complements, so every life state other than Alive selects the
            // dead state.
            _brain.TryToggleState(_aliveState, _npcActor.LifeStatus.LifeState == LifeState.Alive);
            _brain.TryToggleState(_deadState, _npcActor.LifeStatus.LifeState != LifeState.Alive);
        }
    }
}
