/*
 * Empty asset type that NpcProfile's random trait selectors refer to.
 */
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters.Traits
{
    [CreateAssetMenu(menuName = "Bralezo/NPC/Trait Selector")]
    public class NpcTraitSelector : ScriptableObject
    {
        
    }
}
