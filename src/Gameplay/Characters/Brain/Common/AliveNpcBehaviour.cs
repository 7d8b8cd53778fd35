/*
 * Ties an NPC's alive state to its two child brains. While the NPC is alive, the suspicion brain
 * runs and the common behaviour component is enabled; leaving the state switches both off again in
 * reverse order.
 */
using System.Collections.Generic;
using Bralezo.Scripts.Gameplay.Characters.Brain.Suspicion.Brain;
using Fusion;
using Fusion.Addons.FSM;
using UnityEngine;
using UnityEngine.Serialization;

namespace Bralezo.Scripts.Gameplay.Characters.Brain.Common
{
    public class AliveNpcBehaviour : NpcAliveStateBehaviour
    {
        [FormerlySerializedAs("_customerBehaviour")]
        [SerializeField] private CommonNpcBehaviour _commonNpcBehaviour;
        [SerializeField] private SuspicionBrain _suspicionBrain;
        
        /// <summary>
        /// Both children add to the same list, so the common behaviour's machine comes before the
        /// suspicion brain's.
        /// </summary>
        protected override void OnCollectChildStateMachines(List<IStateMachine> stateMachines)
        {
            _commonNpcBehaviour.OnCollectChildStateMachines(stateMachines);
            _suspicionBrain.OnCollectChildStateMachines(stateMachines);
        }

        protected override void OnEnterState()
        {
            _suspicionBrain.SetActive(true);
            _commonNpcBehaviour.enabled = true;
        }

        protected override void OnExitState()
        {
            _commonNpcBehaviour.enabled = false;
            _suspicionBrain.SetActive(false);
        }
    }
}
