/*
 * A component with a MoneyThrown(Item) method whose body does no work.
 */
using Bralezo.Scripts.Utils.Network;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Inventory.ItemUsage.UseActionImplementations.MoneyThrow
{
    public class MoneyThrowFill : MonoBehaviour
    {
        public void MoneyThrown(Item item)
        {
        }
    }
}
