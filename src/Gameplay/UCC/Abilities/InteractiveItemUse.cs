/*
 * An obsolete character ability that does not run alongside other abilities. On Awake it looks up
 * an ActorItemUseAbility among the character's children, and starting it does nothing beyond the
 * base behavior.
 */
#pragma warning disable CS0618
using Bralezo.Scripts.Gameplay.Inventory.ItemUsage;
using Bralezo.Scripts.Utils;
using Opsive.UltimateCharacterController.Character.Abilities;
using UnityEngine;
using Ability = Opsive.UltimateCharacterController.Character.Abilities.Ability;
using AbilityStartType = Opsive.UltimateCharacterController.Character.Abilities.Ability.AbilityStartType;

namespace Bralezo.Scripts.Gameplay.UCC.Abilities
{
    [System.Obsolete("Old UCC ability.")]
    public class InteractiveItemUse : Ability
    {
        private ActorItemUseAbility _itemUser;

        public override bool IsConcurrent => false;

        /// <summary>
        /// Initialize the default values
        /// </summary>
        public override void Awake()
        {
            base.Awake();

            _itemUser = m_CharacterLocomotion.GetComponentInChildren<ActorItemUseAbility>();
        }

        /// <summary>
        /// The ability has started.
        /// </summary>
        protected override void AbilityStarted()
        {
            base.AbilityStarted();
        }
    }
}
