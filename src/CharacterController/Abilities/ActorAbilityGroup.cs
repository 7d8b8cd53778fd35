/*
 * An empty asset type that abilities reference through their AbilityGroup field.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace Bralezo.Scripts.CharacterController.Abilities
{
    [CreateAssetMenu(menuName = "Bralezo/Characters/Ability Group")]
    public class ActorAbilityGroup : ScriptableObject
    {
    }
}
