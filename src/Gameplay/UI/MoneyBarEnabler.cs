/*
 * Stores a serialized GrillFuelBar reference, defines no behavior of its own, and is marked
 * obsolete.
 */
using System;
using Bralezo.Scripts.Gameplay.GrillDomain;
using Bralezo.Scripts.Utils;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.UI
{
    [Obsolete("Uses UCC and also the wrong way to enable the money bar. We enable it when the grill is opened")]
    public class MoneyBarEnabler : MonoBehaviour
    {
        [SerializeField] private GrillFuelBar _moneyBar;
    }
}
