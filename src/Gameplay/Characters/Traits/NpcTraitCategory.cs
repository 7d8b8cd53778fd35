/*
 * Empty asset whose identity alone serves as a key for grouping traits.
 */
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters.Traits
{
    [CreateAssetMenu(menuName = "Bralezo/NPC/Trait Category")]
    public class NpcTraitCategory : ScriptableObject
    {
    }
}
