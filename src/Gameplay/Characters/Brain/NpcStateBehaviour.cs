/*
 * Base for NPC brain states; NpcActor is read through Brain, which NpcBrain assigns when it builds
 * the machine.
 */
using Fusion.Addons.FSM;
using Bralezo.Scripts.CharacterController.NPC;
using Bralezo.Scripts.Utils;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters.Brain
{
    public abstract class NpcStateBehaviour : StateBehaviour<NpcStateBehaviour>
    {
        public NpcBrain Brain { get; set; }

        public NpcActor NpcActor => Brain.NpcActor;
    }
}
