/*
 * Drives a first-person and a third-person TransformIKSetter as one pair, so a drag can switch
 * hand IK for both views at once and place their hand targets. ShouldSetIk passes each assignment
 * to both setters and also keeps it locally. The target properties read and write straight through
 * to the matching setter.
 */
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters
{
    public class PlayerCustomerDragIkSetter : MonoBehaviour
    {
        [SerializeField] TransformIKSetter _firstPersonTransformIKSetter;
        [SerializeField] TransformIKSetter _thirdPersonTransformIKSetter;

        private bool _isDragging;
        
        /// <summary>
        /// The getter returns the locally stored flag, not either setter's value, so it shows the
        /// last value assigned through this component.
        /// </summary>
        public bool ShouldSetIk
        {
            get => _isDragging;
            set
            {
                _isDragging = value;
                _firstPersonTransformIKSetter.ShouldSetIk = value;
                _thirdPersonTransformIKSetter.ShouldSetIk = value;
            }
        }

        public Transform FirstPersonRightTarget
        {
            get => _firstPersonTransformIKSetter.RightTarget;
            set => _firstPersonTransformIKSetter.RightTarget = value;
        }
        
        public Transform FirstPersonLeftTarget
        {
            get => _firstPersonTransformIKSetter.LeftTarget;
            set => _firstPersonTransformIKSetter.LeftTarget = value;
        }
        
        public Transform ThirdPersonRightTarget
        {
            get => _thirdPersonTransformIKSetter.RightTarget;
            set => _thirdPersonTransformIKSetter.RightTarget = value;
        }
        
        public Transform ThirdPersonLeftTarget
        {
            get => _thirdPersonTransformIKSetter.LeftTarget;
            set => _thirdPersonTransformIKSetter.LeftTarget = value;
        }
    }
}
