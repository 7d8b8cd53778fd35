// Stand-in for UCC's serializable UnityEvent types (working, through UnityEngine.Events).
using System;
using Opsive.UltimateCharacterController.Character.Abilities;
using Opsive.UltimateCharacterController.Character.Abilities.Items;
using Opsive.UltimateCharacterController.Items;
using UnityEngine.Events;

namespace Opsive.UltimateCharacterController.Events
{
    [Serializable]
    public class UnityAbilityBoolEvent : UnityEvent<Ability, bool>
    {
    }

    [Serializable]
    public class UnityItemAbilityBoolEvent : UnityEvent<ItemAbility, bool>
    {
    }

    [Serializable]
    public class UnityItemEvent : UnityEvent<CharacterItem>
    {
    }

    [Serializable]
    public class UnityItemIntEvent : UnityEvent<CharacterItem, int>
    {
    }
}
