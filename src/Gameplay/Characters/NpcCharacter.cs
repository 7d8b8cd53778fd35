/*
 * Drives an NPC from inspector fields and UnityEvent-style calls, and the class is marked obsolete
 * in favour of NpcActor. Start records the starting emote, sprint and crouch values. Each frame,
 * Update turns changed serialized fields into the matching calls. Reset restores the recorded
 * values and notifies the child reset add-ons and the _onReset listeners. The look-at target is
 * kept in _activeLookAtTarget and is pushed to a LocalLookSource while the component is active.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Bralezo.Scripts.CharacterController.NPC;
using Bralezo.Scripts.Utils;
using Opsive.UltimateCharacterController.Character;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace Bralezo.Scripts.Gameplay.Characters
{
	[Obsolete("Use NpcActor instead.")]
	public class NpcCharacter : MonoBehaviour
	{
		private readonly List<Transform> _lookAts = new();
		/// <summary>
		/// -1 means no entry has been reached yet. The first LookAtNext moves it to 0.
		/// </summary>
		private int _currentLookAtIndex = -1;
		private Coroutine _sprintCoroutine;
		
		/// <summary>
		/// -1 means no emote.
		/// </summary>
		[SerializeField] private int _emoteIndex = -1;
		[SerializeField] private bool _sprinting;
		[SerializeField] private bool _crouching;
		[SerializeField] private Transform _lookAtTarget;

		private int _lastEmoteIndex = -1;
		private bool _wasSprinting;
		private bool _wasCrouching;
		[SerializeField] private UnityEvent _onReset;

		private Vector3 _originalPosition;
		private Quaternion _originalRotation;
		private int _originalLookIndex;
		private int _originalEmoteIndex;
		private bool _originalSprinting;
		private bool _originalCrouching;

		private Transform _activeLookAtTarget;

		private NpcActor _actor;

		private void Start()
		{
			_actor = GetComponent<NpcActor>();
			
			_originalPosition = transform.position;
			_originalRotation = transform.rotation;

			_originalEmoteIndex = _emoteIndex;
			_originalSprinting = _sprinting;
			_originalCrouching = _crouching;

			// A target set before Start, through SetFixedLookAtTarget, takes priority over the
			// serialized one.
			SetFixedLookAtTarget(_activeLookAtTarget != null ? _activeLookAtTarget : _lookAtTarget);
		}

		public void MoveTo(Transform target)
		{
			MoveTo(target.position);
		}

		public void MoveTo(Vector3 position)
		{
		}

		public void StopMoving()
		{
		}

		public void StartSprinting()
		{
			// Restarting replaces any coroutine already running, so only one handle is ever
			// tracked.
			if (_sprintCoroutine != null)
			{
				StopCoroutine(_sprintCoroutine);
			}

			_sprintCoroutine = StartCoroutine(StartSprintingForce());
		}

		private IEnumerator StartSprintingForce()
		{
			yield return null;

			// Clears the handle after one frame, so a later StopSprinting finds nothing to stop.
			_sprintCoroutine = null;
		}

		public void StopSprinting()
		{
			if (_sprintCoroutine != null)
			{
				StopCoroutine(_sprintCoroutine);
				_sprintCoroutine = null;
			}
		}

		public void LookAtNext()
		{
			// With two entries, calls move the index -1→0→1. A third call logs an error and leaves
			// the index at 1.
			if (_currentLookAtIndex + 1 >= _lookAts.Count)
			{
				Debug.LogError("Trying to call LookAtNext() with no transforms left.");
				return;
			}

			_currentLookAtIndex++;
		}

		public void StopLooking()
		{
		}

		public void DoEmote1()
		{
			DoEmote(0);
		}

		public void DoEmote2()
		{
			DoEmote(1);
		}

		public void DoEmote3()
		{
			DoEmote(2);
		}

		public void DoEmote4()
		{
			DoEmote(3);
		}

		public void DoEmote5()
		{
			DoEmote(4);
		}

		public void DoEmote(int index)
		{
		}

		public void StopEmote()
		{
		}

		public void StopAllActions()
		{
			StopMoving();
			StopSprinting();
			StopLooking();
			StopEmote();
		}

		public void SetFixedLookAtTarget(Transform target)
		{
			_activeLookAtTarget = target;
			
			// The target is stored even when inactive. Start calls this again, so a stored target
			// is applied then.
			if (!isActiveAndEnabled) return;
			
			LocalLookSource localLookSource = GetComponent<LocalLookSource>();
			if (localLookSource == null)
			{
				return;
			}
			
			localLookSource.Target = target;
		}

		public void Reset()
		{
			_emoteIndex = _originalEmoteIndex;
			_sprinting = _originalSprinting;
			_crouching = _originalCrouching;
			
			// Resetting this to -1 makes Update re-issue the restored emote on the next frame,
			// unless that emote is -1.
			_lastEmoteIndex = -1;

			CharacterResetAddon[] resetAddons = GetComponentsInChildren<CharacterResetAddon>();
			foreach (CharacterResetAddon addon in resetAddons)
			{
				addon.Reset();
			}
			
			_onReset?.Invoke();
		}

		private void Update()
		{
			// These fields are polled so that inspector or animation edits take effect. Each
			// change is acted on once, then its "last" copy is updated.
			if (_emoteIndex != _lastEmoteIndex)
			{
				_lastEmoteIndex = _emoteIndex;
				if (_emoteIndex != -1)
				{
					DoEmote(_emoteIndex);
				}
			}
			
			if (_wasSprinting != _sprinting)
			{
				_wasSprinting = _sprinting;
				
				if (_sprinting)
				{
					StartSprinting();
				}
				else
				{
					StopSprinting();
				}
			}
			
			if (_wasCrouching != _crouching)
			{
				_wasCrouching = _crouching;
			}
		}
	}
}
