/*
 * Trait asset with no fields; only its type matters, for example to HasTrait.
 */
using Bralezo.Scripts.Gameplay.Characters.Traits;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters.Roles
{
    [CreateAssetMenu(menuName = "Bralezo/NPC/Hunter Trait")]
    public class HunterTrait : NpcTrait
    {
        
    }
}
