/*
 * On the state authority, passes each money fill request from the input trigger to the ritual as
 * one unit of money. This is separate from the fuel that GrillFuel adds for the same event. The
 * subscription in Spawned is removed in Despawned under the same authority check.
 */
using Fusion;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.GrillDomain
{
    public class GrillMoneyRequirementHandler : NetworkBehaviour
    {
        [SerializeField]
        GrillMoneyInputTrigger _moneyInputTrigger;

        public override void Spawned()
        {
            if (HasStateAuthority)
            {
                _moneyInputTrigger.MoneyFillRequested += OnMoneyFillRequested;
            }
        }

        public override void Despawned(NetworkRunner runner, bool hasState)
        {
            if (HasStateAuthority)
            {
                _moneyInputTrigger.MoneyFillRequested -= OnMoneyFillRequested;
            }
        }

        void OnMoneyFillRequested(Vector3 moneyPosition)
        {
           // One unit per request, so an item thrown in with three charges supplies three.
           GameManager.Ritual.SupplyMoney(1);
        }
    }
}
