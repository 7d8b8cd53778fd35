/*
 * Shows a stream effect on an NPC and applies its IK rules. StopRender rolls the same rules back
 * and hides the effect, so the two calls pair on one actor.
 */
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.CharacterController.NPC;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters.Brain.Customer
{
    public class PeePeeStream: MonoBehaviour
    {
        [SerializeField] private ActorIkRule[] _ikRules;
        
        public void StartRender(NpcActor actor)
        {
            actor.ActorIk.Apply(_ikRules);
            gameObject.SetActive(true);
        }

        public void StopRender(NpcActor actor)
        {
            actor.ActorIk.Rollback(_ikRules);
            gameObject.SetActive(false);
        }
    }
}
