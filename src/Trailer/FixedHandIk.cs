/*
 * Pins the animator's hand IK goals to the assigned hand targets during each IK pass, at full
 * position and rotation weight, and releases a goal once its target becomes null.
 */
using System.Collections.Generic;
using Bralezo.Scripts.Gameplay.Characters.ItemIk;
using GodspearP.BasicUtilities;
using UnityEngine;

namespace Bralezo.Scripts.Trailer
{
    [RequireComponent(typeof(Animator))]
	public class FixedHandIk : MonoBehaviour
	{
        [SerializeField] private HandIkTarget _leftHand;
        [SerializeField] private HandIkTarget _rightHand;

        private Animator _animator;
        /// <summary>
        /// Records which goals this component has driven, so weights are zeroed only for a goal
        /// that was set before, and only once after its target goes null.
        /// </summary>
        private readonly Dictionary<AvatarIKGoal, Transform> _currentTargets = new Dictionary<AvatarIKGoal, Transform>();
        
        private void Awake()
        {
            _animator = GetComponent<Animator>();
        }

        private void OnAnimatorIK(int layerIndex)
        {
            SetIk(_leftHand, AvatarIKGoal.LeftHand);
            SetIk(_rightHand, AvatarIKGoal.RightHand);
        }

        private void SetIk(HandIkTarget target, AvatarIKGoal goal)
        {
            if (target == null)
            {
                if (_currentTargets.TryGetValue(goal, out var currentTarget))
                {
                    _animator.SetIKPositionWeight(goal, 0f);
                    _animator.SetIKRotationWeight(goal, 0f);
                    _currentTargets.Remove(goal);
                }
                return;
            }
            
            // Positions and rotations are read from the target transforms on every pass, so moving
            // a target moves the hand.
            _animator.SetIKPosition(goal, target.transform.position);
            _animator.SetIKPositionWeight(goal, 1);
            _animator.SetIKRotation(goal, target.transform.rotation);
            _animator.SetIKRotationWeight(goal, 1);
            _currentTargets.AddOrModifyValue(goal, target.transform);
        }
    }
}
