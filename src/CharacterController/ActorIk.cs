/*
 * Drives the Animator's look-at IK on the base layer each IK pass, easing the look point and the
 * body and head weights toward their targets, and tweens limb IK weights on request. After
 * OnEnable the first pass snaps to the target values, and LateUpdate turns snapping off so later
 * passes smooth. Apply and Rollback run ActorIkRule tweens through the AnimatorIkUpdater, keeping
 * at most one tracked tween per IK goal and cancelling the older one before starting the next.
 */
using System.Collections.Generic;
using GodspearP.GTween;
using Bralezo.Scripts.CharacterController.LookAt;
using Bralezo.Scripts.Gameplay.Inventory;
using Bralezo.Scripts.Utils.Extensions;
using UnityEngine;

namespace Bralezo.Scripts.CharacterController
{
	
	public class ActorIk : MonoBehaviour
	{
		[SerializeField] private AnimatorIkUpdater _ikSetter;

		[Tooltip("The index of the base layer within the Animator Controller.")]
		[SerializeField]
		private int _baseLayerIndex;

		[Tooltip("The index of the upper body layer within the Animator Controller.")]
		[SerializeField]
		private int m_UpperBodyLayerIndex = 4;

		[Tooltip("The adjustment speed to apply to the Look At position.")]
		[SerializeField]
		private float _lookAtAdjustmentSpeed = 0.5f;

		[Tooltip("Must implement ILookTargetProvider.")]
		[SerializeField]
		private MonoBehaviour _lookTarget;

		[Space]
		[Tooltip("Determines how much weight is applied to the body when looking at the target. (0-1).")]
		[Range(0, 1)]
		[SerializeField]
		private float _lookAtBodyWeight = 0.025f;

		[Tooltip("Determines how much weight is applied to the head when looking at the target. (0-1).")]
		[Range(0, 1)]
		[SerializeField]
		private float _lookAtHeadWeight = 0.2f;

		[Tooltip(
			"A value of 0 means the character is completely unrestrained in motion, 1 means the character motion completely clamped (look at becomes impossible) (0-1).")]
		[Range(0, 1)]
		[SerializeField]
		private float _lookAtClampWeight = 0.35f;

		[Tooltip("The speed at which the look at weight should adjust.")]
		[SerializeField]
		private float _lookAtWeightAdjustmentSpeed = 0.2f;

		[Tooltip("If true the look at target will also be passed to the eyes.")]
		[SerializeField]
		private bool _useEyesLookAt;
		[SerializeField] private EyesLookAt _eyesLookAt;
		
		private Animator _animator;
		private ActorController _actor;

		private bool _snapToValues;

		private float _lookAtBodyIKWeight;
		private float _lookAtHeadIKWeight;

		private Vector3 _lastActorPosition;
		private Vector3 _lookAtPosition;
		
		/// <summary>
		/// Maps each IK goal to the LeanTween id of its running tween; an entry is removed when its
		/// tween completes.
		/// </summary>
		private readonly Dictionary<ActorIkGoal, int> _activeIkTweens = new();

		public float LookAtAdjustmentSpeed
		{
			get => _lookAtAdjustmentSpeed;
			set => _lookAtAdjustmentSpeed = value;
		}

		public IActorLookAtTargetProvider LookTargetProvider { get; set; }

		private void Awake()
		{
			_animator = GetComponent<Animator>();
			_actor = GetComponentInParent<ActorController>(true);

			// A provider set from code before Awake takes precedence; otherwise _lookTarget must
			// carry one.
			if (LookTargetProvider == null)
				LookTargetProvider = _lookTarget.GetComponent<IActorLookAtTargetProvider>();
		}

		private void OnEnable()
		{
			_snapToValues = true;
		}

		private bool IsLookTargetProvider(MonoBehaviour component) => component.HasComponent<IActorLookAtTargetProvider>();
		
		private void OnAnimatorIK(int layerIndex)
		{
			if (layerIndex == _baseLayerIndex)
				LookAtTarget();
		}

		private void LookAtTarget()
		{
			// Movement since the last pass is added to the smoothed point below, so the look point
			// travels with the actor instead of trailing behind it.
			var actorMovement = _actor.transform.position - _lastActorPosition;
			_lastActorPosition = _actor.transform.position;

			var lookAtPosition = LookTargetProvider.GetLookAtTarget();
			if (_useEyesLookAt)
			{
				_eyesLookAt.LookAtPoint = LookTargetProvider.GetLookAtTarget(true);
			}
			
			// Lerps with a fixed factor per pass: at 0.5, a point 2 m off the target ends up 1 m
			// off.
			_lookAtPosition = _snapToValues
				? lookAtPosition
				: Vector3.Lerp(_lookAtPosition + actorMovement, lookAtPosition, _lookAtAdjustmentSpeed);

			// When the raw target is above this transform's origin, the smoothed point is kept
			// from dropping below the actor's horizontal plane by clamping its local y to 0.
			if (transform.InverseTransformPoint(lookAtPosition).y > 0)
			{
				var localPosition = _actor.transform.InverseTransformPoint(_lookAtPosition);
				if (localPosition.y < 0)
				{
					localPosition.y = 0;
					_lookAtPosition = _actor.transform.TransformPoint(localPosition);
				}
			}

			_animator.SetLookAtPosition(_lookAtPosition);

			_lookAtBodyIKWeight = _snapToValues
				? _lookAtBodyWeight
				: Mathf.Lerp(_lookAtBodyIKWeight, _lookAtBodyWeight, _lookAtWeightAdjustmentSpeed);
			_lookAtHeadIKWeight = _snapToValues
				? _lookAtHeadWeight
				: Mathf.Lerp(_lookAtHeadIKWeight, _lookAtHeadWeight, _lookAtWeightAdjustmentSpeed);

			// The eyes weight is 0 here, and the clamp weight limits how far the body and head may
			// turn.
			_animator.SetLookAtWeight(1, _lookAtBodyIKWeight, _lookAtHeadIKWeight, 0, _lookAtClampWeight);
		}

		private void LateUpdate()
		{
			// Ends the snap window that OnEnable opened.
			_snapToValues = false;
		}

		public void Apply(ICollection<ActorIkRule> rules)
		{
			foreach (var rule in rules)
			{
				if (_activeIkTweens.TryGetValue(rule.Goal, out var existingTweenId))
					LeanTween.cancel(existingTweenId);

				// The new tween starts from the goal's current weight, so cutting in mid-tween
				// causes no jump.
				_activeIkTweens[rule.Goal] = rule.TweenIn(_ikSetter).setOnComplete(delegate { _activeIkTweens.Remove(rule.Goal); }).id;
			}
		}
		
		public void Rollback(ICollection<ActorIkRule> rules)
		{
			foreach (var rule in rules)
			{
				if (_activeIkTweens.TryGetValue(rule.Goal, out var existingTweenId))
					LeanTween.cancel(existingTweenId);

				// Rollback tweens the same goals back to a weight of 0.
				_activeIkTweens[rule.Goal] = rule.TweenOut(_ikSetter).setOnComplete(delegate { _activeIkTweens.Remove(rule.Goal); }).id;
			}
		}
	}
}
