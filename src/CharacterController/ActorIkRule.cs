/*
 * Describes one limb IK goal with a target Transform and weight. It builds LeanTween value tweens
 * that move that goal's weight on an AnimatorIkUpdater either in to TargetWeight or out to 0.
 */
using System;
using GodspearP.GTween;
using Bralezo.Scripts.Gameplay.Inventory;
using UnityEngine;

namespace Bralezo.Scripts.CharacterController
{
	[Serializable]
	public class ActorIkRule
	{
		public ActorIkGoal Goal;
		public float TargetWeight = 1;
		public Transform Target;
		
		public LeanTweenData IkInTweenData;
		public LeanTweenData IkOutTweenData;

		public LTDescr TweenIn(AnimatorIkUpdater ikSetter)
		{
			var ikGoal = GetAvatarIKGoal();
			// The target is set before the weight rises; TweenOut leaves the target untouched.
			ikSetter.SetIkTarget(ikGoal, Target);
			return LeanTween.value(ikSetter.GetIkWeight(ikGoal), TargetWeight, IkInTweenData.Duration)
				.setData( IkInTweenData )
				.setOnUpdate(value => ikSetter.SetIkWeight(ikGoal, value));
		}
		
		public LTDescr TweenOut(AnimatorIkUpdater ikSetter)
		{
			var ikGoal = GetAvatarIKGoal();
			return LeanTween.value(ikSetter.GetIkWeight(ikGoal), 0, IkOutTweenData.Duration)
				.setData( IkOutTweenData )
				.setOnUpdate(value => ikSetter.SetIkWeight(ikGoal, value));
		}

		/// <summary>
		/// Any goal value not listed falls back to the right hand.
		/// </summary>
		private AvatarIKGoal GetAvatarIKGoal() => Goal switch
		{
			ActorIkGoal.LeftFoot => AvatarIKGoal.LeftFoot,
			ActorIkGoal.RightFoot => AvatarIKGoal.RightFoot,
			ActorIkGoal.LeftHand => AvatarIKGoal.LeftHand,
			ActorIkGoal.RightHand => AvatarIKGoal.RightHand,
			_ => AvatarIKGoal.RightHand
		};
	}
}
