/*
 * Trait asset holding customer timing values, with defaults of 15 for eating and 300 for the
 * longest wait.
 */
using Bralezo.Scripts.Gameplay.Characters.Traits;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters.Roles
{
    [CreateAssetMenu(menuName = "Bralezo/NPC/Customer Trait")]
    public class CustomerTrait : NpcTrait
    {
        [Tooltip("How fast does this customer eat.")]
        public float EatDuration = 15;

        [Tooltip("If waiting longer than this for - excluding distractions, will leave unhappy.")]
        public float MaxWaitDuration = 300;
    }
}
