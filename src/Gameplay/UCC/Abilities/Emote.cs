/*
 * A character ability that plays an emote chosen by index. Pressing the emote that is already
 * playing stops it, and pressing a different one replaces it. The last index is exposed as the
 * ability's int data, and the emote stops as soon as the character moves.
 */
using System;
using Bralezo.Scripts.Utils;
using Opsive.UltimateCharacterController.Character.Abilities;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.UCC.Abilities
{
    [DefaultStartType(AbilityStartType.ButtonDown)]
    [DefaultStopType(AbilityStopType.Manual)]
    [DefaultAbilityIndex(23)]
    [DefaultUseRootMotionPosition(AbilityBoolOverride.True)]
    [DefaultUseRootMotionRotation(AbilityBoolOverride.True)]
    [Serializable]
    public class Emote : Ability
    {
        private int _lastEmoteIndex = -1;

        public override int AbilityIntData => _lastEmoteIndex;
        public override bool IsConcurrent => true; //allow interacting while emoting
        public override bool CanReceiveMultipleStarts => true; //keeps ability active, stopping or starting the 'new' emote.
        
        public override bool CanInputStartAbility(Opsive.Shared.Input.IPlayerInput playerInput)
        {
            var canStart = base.CanInputStartAbility(playerInput);
            // The same input index while the ability is active toggles it off: the ability stops
            // and this start is refused.
            if (IsActive && InputIndex == _lastEmoteIndex)
            {
                StopAbility();
                canStart = false;
            }

            if (canStart)
            {
                _lastEmoteIndex = InputIndex;
            }
            
            return canStart;
        }

        public void StartEmote(int index)
        {
            // Read before StopAbility so IsActive still reflects the emote that was playing. For
            // example, if index 2 is active and StartEmote(2) is called, this is false and the
            // emote only stops.
            bool willStart = !IsActive || index != _lastEmoteIndex;
            
            StopAbility();

            if (willStart)
            {
                _lastEmoteIndex = index;
                StartAbility();
            }
        }
        
        public override void ApplyPosition()
        {
            base.ApplyPosition();
            if (m_CharacterLocomotion.Moving)
            {
                StopAbility();
            }
        }
    }
}
