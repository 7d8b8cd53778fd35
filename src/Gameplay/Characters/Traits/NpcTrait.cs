/*
 * Base asset for NPC traits. Its Category is the key NpcTraitCoordinator uses to look up limits.
 */
using Bralezo.Scripts.Systems;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters.Traits
{
    [CreateAssetMenu (menuName = "Bralezo/NPC/Generic Trait")]
    public class NpcTrait : IdentifiableScriptableObject
    {
        public NpcTraitCategory Category;
    }
}
