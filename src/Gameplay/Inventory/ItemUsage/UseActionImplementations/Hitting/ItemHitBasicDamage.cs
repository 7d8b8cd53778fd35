/*
 * Reacts to an item hit by calling Hit on every IBasicDamageable found on the struck object or its
 * parents, doing nothing when there are none; it keeps the default priority 0 and accepts every
 * hit.
 */
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.Gameplay.Health;
using Bralezo.Scripts.Gameplay.Inventory.ItemUsage.UseActionImplementations.Hitting.Base;
using Bralezo.Scripts.Utils.Extensions;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Inventory.ItemUsage.UseActionImplementations.Hitting
{
    public class ItemHitBasicDamage : MonoBehaviour, IItemHitReactor
    {
        public void HitSomething(ItemUseHitData data)
        {
            var damageables = data.HitObject.GetComponentsInParent<IBasicDamageable>();
            if (damageables.IsNullOrEmpty()) return;
            
            foreach (var damageable in damageables)
            {
                damageable.Hit();
            }
        }
    }
}
