/*
 * Lets an owner add its child Fusion state machines to a caller-supplied list.
 */
using System.Collections.Generic;
using Fusion.Addons.FSM;

namespace Bralezo.Scripts.Gameplay.Characters.Brain {
    public interface IChildStateMachineOwner
    {
        void OnCollectChildStateMachines(List<IStateMachine> stateMachines);
    }
}
