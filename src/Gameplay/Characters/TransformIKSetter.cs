/*
 * Pins an Animator's hands and feet to target transforms during the IK pass. Each limb has a
 * default target set in the inspector, and a custom target overrides it while the custom target is
 * non-null. ShouldSetIk turns the effect on and off. Turning it off marks the weights dirty, so
 * the next IK pass writes zero weights once and later passes leave the animator alone.
 */
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters
{
    [RequireComponent(typeof(Animator))]
    public class TransformIKSetter : MonoBehaviour
    {
        [SerializeField] Animator _animator;
        [SerializeField] Transform _defaultLeftTarget;
        [SerializeField] Transform _defaultRightTarget;
        [SerializeField] Transform _defaultRightLegTarget;
        [SerializeField] Transform _defaultLeftLegTarget;
        
        [SerializeField] bool _defaultShouldSetIk;
        
        private Transform _customLeftTarget;
        public Transform LeftTarget
        {
            // Setting the custom target to null falls back to the default. Unity's != also treats
            // a destroyed custom target as null, so that falls back too.
            get => _customLeftTarget != null ? _customLeftTarget : _defaultLeftTarget;
            set => _customLeftTarget = value;
        }
        
        private Transform _customRightTarget;
        public Transform RightTarget
        {
            get => _customRightTarget != null ? _customRightTarget : _defaultRightTarget;
            set => _customRightTarget = value;
        }
        
        private Transform _customRightLegTarget;

        public Transform RightLegTarget
        {
            get => _customRightLegTarget != null ? _customRightLegTarget : _defaultRightLegTarget;
            set => _customRightLegTarget = value;
        }
        
        private Transform _customLeftLegTarget;
        public Transform LeftLegTarget
        {
            get => _customLeftLegTarget != null ? _customLeftLegTarget : _defaultLeftLegTarget;
            set => _customLeftLegTarget = value;
        }
        
        private bool _shouldSetIk;
        private bool _isShouldSetIkDirty;

        public bool ShouldSetIk
        {
            get => _shouldSetIk;
            set
            {
                // Only a real change sets the flag, and |= keeps it set until SetIkWeights clears
                // it. Switching off and on again between two IK passes therefore still leaves it
                // dirty.
                _isShouldSetIkDirty |= _shouldSetIk != value;
                _shouldSetIk = value;
            }
        }

        /// <summary>
        /// Goes through the setter rather than the field, so the dirty flag is set too.
        /// </summary>
        private void Awake()
        {
            if (_defaultShouldSetIk)
            {
                ShouldSetIk = true;
            }
        }

        private void OnAnimatorIK(int layerIndex)
        {
            if (_animator == null)
            {
                return;
            }
            
            // When off, zero weights are written only on the first pass after the change. Later
            // passes return without touching the animator.
            if (!ShouldSetIk)
            {
                if (_isShouldSetIkDirty)
                {
                    SetIkWeights(0);
                }
                
                return;
            }
            
            // Every active pass sets the weight to 1 for all four limbs, even a limb whose target
            // is null. That limb then gets no new position or rotation.
            SetIkWeights(1);
        
            if (RightTarget != null)
            {
                _animator.SetIKPosition(AvatarIKGoal.RightHand, RightTarget.position);
                _animator.SetIKRotation(AvatarIKGoal.RightHand, RightTarget.rotation);
            }
        
            if (LeftTarget != null)
            {
                _animator.SetIKPosition(AvatarIKGoal.LeftHand, LeftTarget.position);
                _animator.SetIKRotation(AvatarIKGoal.LeftHand, LeftTarget.rotation);
            }
            
            if (RightLegTarget != null)
            {
                _animator.SetIKPosition(AvatarIKGoal.RightFoot, RightLegTarget.position);
                _animator.SetIKRotation(AvatarIKGoal.RightFoot, RightLegTarget.rotation);
            }
        
            if (LeftLegTarget != null)
            {
                _animator.SetIKPosition(AvatarIKGoal.LeftFoot, LeftLegTarget.position);
                _animator.SetIKRotation(AvatarIKGoal.LeftFoot, LeftLegTarget.rotation);
            }
        }

        /// <summary>
        /// Writes one weight to the position and rotation of all four goals, then clears the dirty
        /// flag, so the zero-weight write happens once per switch-off.
        /// </summary>
        private void SetIkWeights(float weight)
        {
            _animator.SetIKPositionWeight(AvatarIKGoal.RightHand, weight);
            _animator.SetIKRotationWeight(AvatarIKGoal.RightHand, weight);
            
            _animator.SetIKPositionWeight(AvatarIKGoal.LeftHand, weight);
            _animator.SetIKRotationWeight(AvatarIKGoal.LeftHand, weight);
            
            _animator.SetIKPositionWeight(AvatarIKGoal.RightFoot, weight);
            _animator.SetIKRotationWeight(AvatarIKGoal.RightFoot, weight);
            
            _animator.SetIKPositionWeight(AvatarIKGoal.LeftFoot, weight);
            _animator.SetIKRotationWeight(AvatarIKGoal.LeftFoot, weight);

            _isShouldSetIkDirty = false;
        }
    }
}
