/*
 * Applies inspector overrides to an NPC prefab before other scripts run. At the earliest execution
 * order, Awake finds the child ActorController and exits if there is none. It then disables the
 * brain, which NpcBehaviourConfig turns back on at spawn. It sets the model, animator, look-at
 * targets and follow mode straight away. Steps that need the loaded rig are registered on
 * CharacterModelLoader.OnCharacterModelReady: the outfit, bone attachments, expression, name
 * label, suspicion display and UI camera. A CharacterModelLoader is therefore required whenever an
 * actor exists.
 */
using System.Collections.Generic;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.CharacterController.LookAt;
using Bralezo.Scripts.Gameplay.Characters.Brain;
using Bralezo.Scripts.Gameplay.Characters.Brain.Suspicion.Visuals;
using Bralezo.Scripts.Gameplay.Characters.Expressions;
using Bralezo.Scripts.Gameplay.Characters.Model;
using Bralezo.Scripts.Gameplay.Characters.UI;
using Bralezo.Scripts.Gameplay.Network.Characters.Player;
using Bralezo.Scripts.Utils;
using UnityEngine;
using UnityEngine.Serialization;

namespace Bralezo.Scripts.Gameplay.Characters
{
	[DefaultExecutionOrder(int.MinValue)]
	public class NpcConfig : MonoBehaviour
	{
		[SerializeField] private CharacterModelDefinition _characterModel;
		[SerializeField] private PlayerOutfit _playerOutfit;
		
		[SerializeField] private float _lookAtAdjustmentSpeed = 0.25f;
		[SerializeField, Tooltip("Will show player name above the npc.")] private string _playerName;
		/// <summary>
		/// 0 to 1. The value is always shown once the model is ready, 0 included.
		/// </summary>
		[SerializeField, Range(0, 1), Tooltip("Will activate suspicion UI above the npc.")] private float _suspicionLevel;
		[SerializeField, Tooltip("Camera the UI elements should look at, leave empty to use main camera.")] private Camera _targetCamera;
		/// <summary>
		/// Assigning one disables the actor's AnimatorController component while leaving the
		/// Animator running with this controller.
		/// </summary>
		[SerializeField, Tooltip("Will remove gravity if custom animator controller.")] private RuntimeAnimatorController _animatorController;
		[SerializeField] private CharacterExpression _expression;
		[SerializeField, Tooltip("If set will disable the actor movement and follow the transform position/rotation every frame.")] private Transform _followTransform;
		
		/// <summary>
		/// The attribute keeps the values saved under the old field name.
		/// </summary>
		[FormerlySerializedAs("_lookAtTarget")] [SerializeField] private Transform _headLookAtTarget;
		[SerializeField, Tooltip("Will use same as head if left empty.")] private Transform _eyesLookAtTarget;
		
		[SerializeField, Tooltip("These items will be moved under the rig in play mode.")] private List<Attachment> _attachments = new();

		[System.Serializable]
		private struct Attachment
		{
			public HumanBodyBones BoneId;
			public Transform Transform;
		}
		
		private Vector3 _position;
		private Quaternion _rotation;

		private void Awake()
		{
			ActorController actor = GetComponentInChildren<ActorController>();
			if (actor == null)
			{
				return;
			}

			actor.name = name;
			
			NpcBrain brain = GetComponentInChildren<NpcBrain>();
			if (brain != null)
			{
				// Kept off until spawn, so it cannot act on half-configured state.
				brain.gameObject.SetActive(false);
			}

			CharacterModelLoader characterModelLoader = GetComponentInChildren<CharacterModelLoader>();

			_position = actor.transform.position;
			_rotation = actor.transform.rotation;

			if (_characterModel != null)
			{
				characterModelLoader.CharacterModel = _characterModel;
			}

			if (_animatorController != null)
			{
				actor.AnimatorController.Animator.runtimeAnimatorController = _animatorController;
				actor.AnimatorController.enabled = false;
			}

			// Zero or negative values leave the ActorIk speed as it was.
			if (_lookAtAdjustmentSpeed > 0)
			{
				GetComponentInChildren<ActorIk>().LookAtAdjustmentSpeed = _lookAtAdjustmentSpeed;
			}
			
			CompositeLookAtSource compositeLookAt = GetComponentInChildren<CompositeLookAtSource>();
			if (_headLookAtTarget != null)
			{
				// Index 0 is also the source whose target the eyes override below. Without an eyes
				// target, the eyes follow the head target.
				compositeLookAt.SetLookAt(_headLookAtTarget, 0);
			}

			if (_eyesLookAtTarget != null)
			{
				compositeLookAt.GetLookAtSource(0).SetTarget(_eyesLookAtTarget, false);
			}

			if (_playerOutfit == null)
			{
				// Without an outfit, the customization controls are switched off. The ready
				// callback's enabled check then skips ApplyOutfit.
				GetComponentInChildren<PlayerCustomizationControls>().gameObject.SetActive(false);
			}

			if (_followTransform != null)
			{
				actor.FollowMode.SetActive(_followTransform);
			}

			characterModelLoader.OnCharacterModelReady += () =>
			{
				// The name is set again after the model loads.
				actor.name = name;
				
				if (_playerOutfit != null)
				{
					PlayerCustomizationControls customization = GetComponentInChildren<PlayerCustomizationControls>();
					if (customization.enabled)
					{
						customization.ApplyOutfit(_playerOutfit);
					}
				}
				
				Animator animator = actor.AnimatorController.Animator;

				foreach (Attachment attachment in _attachments)
				{
					Transform bone = animator.GetBoneTransform(attachment.BoneId);
					if (bone != null)
					{
						// worldPositionStays is false, so the item keeps its local offset relative
						// to the bone. Missing bones are skipped and the item stays where it was.
						attachment.Transform.SetParent(bone, false);
					}
				}

				if (_expression != null)
				{
					CharacterExpressionController characterExpression = GetComponentInChildren<CharacterExpressionController>();
					if (characterExpression != null)
					{
						characterExpression.ActivateExpression(_expression);
					}
				}

				if (!string.IsNullOrEmpty(_playerName))
				{
					// Includes inactive children, so the label can be found even while hidden.
					GetComponentInChildren<NpcAboveHead>(true).SetNpcName(_playerName);
				}

				GetComponentInChildren<SuspicionVisualsController>(true).ShowSuspicionLevel(_suspicionLevel);
				
				if (_targetCamera != null)
				{
					foreach (RotateToCamera rotateToCamera in GetComponentsInChildren<RotateToCamera>(true))
					{
						rotateToCamera.TargetCamera = _targetCamera;
					}
				}
			};
		}
	}
}
