/*
 * Empty asset; GetFirst compares its instances by reference to group action entries.
 */
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.UI.PlayerActions
{
    [CreateAssetMenu(menuName = "Bralezo/Characters/Player Action Context Info Group")]
    public class PlayerActionContextInfoGroup : ScriptableObject
    {
    }
}
