/*
 * Asset that switches an Animator into a numbered animation set by writing the set id and firing a
 * shared trigger.
 */
using UnityEngine;

namespace Bralezo.Scripts.CharacterController
{
    [CreateAssetMenu(menuName = "Bralezo/Misc/Animation Set")]
    public class AnimationSet : ScriptableObject
    {
        [SerializeField] private string _name;
        [SerializeField]  private int _animationSetId;

        public static readonly int AnimationSetId = Animator.StringToHash("AnimationSetId");
        private static readonly int StartAnimationSet = Animator.StringToHash("StartAnimationSet");
        
        public void Toggle(Animator animator, bool active)
        {
            if (active)
                Activate(animator);
            else
                Deactivate(animator);
        }
        
        public void Activate(Animator animator)
        {
            animator.SetInteger(AnimationSetId, _animationSetId);
            animator.SetTrigger(StartAnimationSet);
        }
        
        public void Deactivate(Animator animator)
        {
            // Deactivation writes 0 and fires the same trigger, so an asset whose id is 0 makes
            // Activate and Deactivate identical.
            animator.SetInteger(AnimationSetId, 0);
            animator.SetTrigger(StartAnimationSet);
        }
    }
}
