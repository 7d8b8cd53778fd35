/*
 * Ties a player's control to its life state: on each local life-state change it enables
 * ActorInputProcessor only while Alive, and on entering any other state it stops every ability.
 * _actor must be assigned before Awake, because the subscription happens there.
 */
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.Gameplay.Health;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Inventory.ItemUsage.UseActionImplementations.Hitting
{
    public class PlayerLifeStateInputDisabler : MonoBehaviour
    {
        [SerializeField] private PlayerActor _actor;

        private void Awake()
        {
            _actor.LifeStatus.LifeStateChangedLocal += LifeStatus_LifeStateChangedLocal;
        }

        private void OnDestroy()
        {
            _actor.LifeStatus.LifeStateChangedLocal -= LifeStatus_LifeStateChangedLocal;
        }

        private void LifeStatus_LifeStateChangedLocal(LifeStateChangedData args)
        {
            _actor.GetComponent<ActorInputProcessor>().enabled = args.LifeState == LifeState.Alive;
            
            if (args.LifeState != LifeState.Alive)
            {
                foreach (var actorAbility in _actor.Abilities)
                {
                    actorAbility.StopAbility();
                }
            }
        }
    }
}
