/*
 * When the actor's life status reports any state other than Alive, the actor's inventory is asked
 * to drop the held item. The subscription is made in the base class's OnAwake hook and removed in
 * OnDestroy.
 */
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Health.ActorLifeState
{
    [RequireComponent(typeof(ActorLifeStatus))]
    public class ActorDropHeldItemOnKnockout : CharacterController.ActorNetworkComponent
    {
        private ActorLifeStatus _lifeStatus;

        protected override void OnAwake()
        {
            _lifeStatus = GetComponent<ActorLifeStatus>();
            _lifeStatus.LifeStateChangedLocal += LifeStatus_LifeStateChangedLocal;
        }

        private void OnDestroy()
        {
            _lifeStatus.LifeStateChangedLocal -= LifeStatus_LifeStateChangedLocal;
        }

        private void LifeStatus_LifeStateChangedLocal(LifeStateChangedData args)
        {
            // This covers every non-Alive state, so both knockout and death drop the item.
            if (args.LifeState != LifeState.Alive)
            {
                Actor.Inventory.RequestDropItem(false, true, true);
            }
        }
    }
}
