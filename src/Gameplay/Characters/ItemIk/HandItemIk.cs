/*
 * During each IK pass, pins the animator's hands to active HandIkTarget objects found under the
 * character's item slots. Slot ID 0 drives the left hand, ID 1 drives the right, and other IDs are
 * ignored. _currentTargets records which hands are pinned, so their weights are dropped to zero
 * once when the target disappears.
 */
using System.Collections.Generic;
using System.Linq;
using GodspearP.BasicUtilities;
using Opsive.UltimateCharacterController.Items;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters.ItemIk
{
    [RequireComponent(typeof(Animator))]
    public class HandItemIk : MonoBehaviour
    {
        private readonly Dictionary<AvatarIKGoal, Transform> _currentTargets = new();

        private Animator _animator;
        private CharacterItemSlot[] _itemSlotsOnCharacter;

        private void Awake()
        {
            // Slots are found only once, so slots added after Awake are not driven.
            _itemSlotsOnCharacter = GetComponentsInChildren<CharacterItemSlot>();
            _animator = GetComponent<Animator>();
        }

        private void OnAnimatorIK(int layerIndex)
        {
            foreach (CharacterItemSlot characterItemSlot in _itemSlotsOnCharacter)
            {
                switch (characterItemSlot.ID)
                {
                    case 0:
                        SetIk(characterItemSlot.gameObject, AvatarIKGoal.LeftHand);

                        break;
                    case 1:
                        SetIk(characterItemSlot.gameObject, AvatarIKGoal.RightHand);

                        break;
                }
            }
        }

        private void SetIk(GameObject gameObject, AvatarIKGoal goal)
        {
            // The slot's whole hierarchy is searched on each pass, so the target follows whichever
            // item is active; the first matching target wins.
            var activeTarget = gameObject.GetComponentsInChildren<HandIkTarget>()
                .FirstOrDefault(x => x.isActiveAndEnabled && x.TargetGoal == goal);

            if (activeTarget == null)
            {
                // Only a hand that was pinned is released, and its entry is removed so that this
                // runs only once.
                if (_currentTargets.TryGetValue(goal, out _))
                {
                    _animator.SetIKPositionWeight(goal, 0);
                    _animator.SetIKRotationWeight(goal, 0);
                    _currentTargets.Remove(goal);
                }

                return;
            }

            _animator.SetIKPosition(goal, activeTarget.transform.position);
            _animator.SetIKPositionWeight(goal, 1);

            _animator.SetIKRotation(goal, activeTarget.transform.rotation);
            _animator.SetIKRotationWeight(goal, 1);

            _currentTargets.AddOrModifyValue(goal, activeTarget.transform);
        }
    }
}
