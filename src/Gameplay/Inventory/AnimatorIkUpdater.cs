/*
 * Keeps one AnimatorIkTargetData per AvatarIKGoal and pushes their poses and weights into the
 * Animator on each IK pass. Other components call SetIkTarget, FreezeIkTargetLocally and the
 * weight accessors. Nothing reaches the Animator until OnAnimatorIK runs, which Unity calls only
 * for layers that have the IK pass enabled.
 */
using System;
using System.Collections.Generic;
using Bralezo.Scripts.Utils.Extensions;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Inventory
{
    [RequireComponent(typeof(Animator))]
    public class AnimatorIkUpdater : MonoBehaviour
    {
        private Animator _animator;
        private Dictionary<AvatarIKGoal, AnimatorIkTargetData> _ikTargets = new();
        
        private void Awake()
        {
            _animator = GetComponent<Animator>();
            _ikTargets.Clear();
            
            // Fills an entry for each enum value, so lookups for any AvatarIKGoal succeed after
            // Awake; goals that are never set keep weight 0 and have no effect.
            foreach (var ikGoal in Enum.GetValues(typeof(AvatarIKGoal)))
            {
                _ikTargets.Add((AvatarIKGoal)ikGoal, new AnimatorIkTargetData());
            }
        }

        public void SetIkTarget(AvatarIKGoal ikGoal, Transform targetTransform)
        {
            if (_ikTargets.TryGetValue(ikGoal, out var ikGoalTarget))
            {
                ikGoalTarget.SetTargetTransform(targetTransform);
            }
        }

        public void FreezeIkTargetLocally(AvatarIKGoal ikGoal, Transform parentTransform)
        {
            if (_ikTargets.TryGetValue(ikGoal, out var ikGoalTarget))
            {
                ikGoalTarget.FreezeTargetTransformLocally(parentTransform);
            }
        }

        public void SetIkWeight(AvatarIKGoal ikGoal, float weight)
        {
            if (_ikTargets.TryGetValue(ikGoal, out var ikGoalTarget))
            {
                ikGoalTarget.Weight = weight;
            }
        }

        public float GetIkWeight(AvatarIKGoal ikGoal)
        {
            if (_ikTargets.TryGetValue(ikGoal, out var ikGoalTarget))
            {
                return ikGoalTarget.Weight;
            }
            
            // Reached only for a goal with no entry, e.g. when called before Awake has filled the
            // dictionary.
            return 0f;
        }

        private void OnAnimatorIK(int layerIndex)
        {
            foreach (var ikGoal in _ikTargets)
            {
                _animator.SetIKPosition(ikGoal.Key, ikGoal.Value.TargetPosition);
                _animator.SetIKRotation(ikGoal.Key, ikGoal.Value.TargetRotation);
                _animator.SetIKPositionWeight(ikGoal.Key, ikGoal.Value.Weight);
                // One weight drives both position and rotation.
                _animator.SetIKRotationWeight(ikGoal.Key, ikGoal.Value.Weight);
            }
        }

    }
}
