/*
 * Runs a networked chant resource that drains while the player chants and refills afterwards, and
 * hypnotizes NPCs caught in a box in front of the character. The state authority moves the
 * resource through Full, Draining, Empty and Refilling in FixedUpdateNetwork. Only the state and
 * one tick timer are stored, and Remaining derives the current amount from them. Once the chant
 * has run for its minimum time, each tick detects NPCs, hypnotizes those in the box and releases
 * those that have left it. Render callbacks drive the expression, audio and beam, and ForceActive
 * starts a chant of a given length that cannot be stopped until it drains.
 */
using System;
using System.Collections.Generic;
using Fusion;
using FusionHelpers;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.CharacterController.Abilities.Emote;
using Bralezo.Scripts.CharacterController.NPC;
using Bralezo.Scripts.Gameplay.Characters;
using Bralezo.Scripts.Gameplay.Characters.Brain.Suspicion;
using Bralezo.Scripts.Gameplay.Characters.Expressions;
using Bralezo.Scripts.Gameplay.Locations;
using Bralezo.Scripts.Menus.Popups;
using Bralezo.Scripts.Utils.Configuration;
using Bralezo.Scripts.Utils.Extensions;
using Bralezo.Scripts.Gameplay.Health;
using UnityEngine;

namespace Bralezo.Scripts.CharacterController.Abilities.Chant
{
	/// <summary>
	/// Handles player chanting for hypnotizing humans.
	/// </summary>
	[RequireComponent(typeof(ActorEmoteAbility))]
	public class ActorChantAbility : InputActionActorAbility<PlayerActor>
	{
		/// <summary>
		/// State and StateTimer are the only networked resource data; the amount itself is never
		/// stored, so every peer derives it through Remaining.
		/// </summary>
		[Networked]
		private ChantResourceState State { get; set; } = ChantResourceState.Full;

		/// <summary>
		/// Its meaning depends on State: time until empty while Draining, time until full while
		/// Refilling, and None otherwise.
		/// </summary>
		[Networked]
		private TickTimer StateTimer { get; set; }

		[SerializeField]
		private UnityEngine.Transform _lookOrigin;

		// Layers of entities that can be hypnotized (i.e. NPCs)
		[SerializeField]
		private LayerMaskVariable _npcLayerMask;

		[SerializeField]
		private ParticleSystem _chantBeam;
		
		[SerializeField]
		private PopupMessage _hypnotizeHint;

		[SerializeField]
		private CharacterChantAudioManager _chantingAudioPlayer;
		
		[SerializeField]
		private CharacterExpressionController _expressionController;

		[SerializeField]
		private CharacterExpression _chantExpression;

		/// <summary>
		/// Amount of chant left, in seconds of chanting. Draining spends one unit per second, so
		/// the remaining time is the amount. Refilling counts down the time to full; with capacity
		/// 5, rate 0.25 and 4 s left, this gives 5 − 4 × 0.25 = 4.
		/// </summary>
		public float Remaining
		{
			get
			{
				return State switch
				{
					ChantResourceState.Full => _currentCapacity,
					ChantResourceState.Empty => 0f,
					ChantResourceState.Draining => Mathf.Clamp(StateTimer.RemainingTime(Runner) ?? 0f, 0f, _currentCapacity),
					ChantResourceState.Refilling =>
						Mathf.Clamp(_currentCapacity - ((StateTimer.RemainingTime(Runner) ?? 0f) * _refillRate), 0f, _currentCapacity),
					_ => 0f
				};
			}
		}

		/// <summary>
		/// Default full amount in seconds; it is copied into _currentCapacity at initialization and
		/// again after each stop.
		/// </summary>
		[SerializeField]
		private float _capacity = 5f;
		
		/// <summary>
		/// Units regained per second; StartRefilling divides the missing amount by this to get the
		/// refill time.
		/// </summary>
		[SerializeField]
		private float _refillRate = 0.25f;
		
		[SerializeField]
		[Tooltip("Minimum time that player should be chanting before hypnotizing works.")]
		private float _minimumChantDuration = 0.25f;

		[SerializeField]
		private Vector3 _overlapBoxSize = UnityEngine.Vector3.one;
		
		[SerializeField]
		[Tooltip("Center offset of the overlap box from the look origin point.")]
		private Vector3 _overlapBoxOffset = UnityEngine.Vector3.forward;
		
		/// <summary>
		/// Target sets from the previous tick and the current tick; the two lists are swapped each
		/// tick rather than reallocated.
		/// </summary>
		private List<NpcActor> _activeTargets = new();
		private List<NpcActor> _candidateTargets = new();

		/// <summary>
		/// Fixed result buffer for OverlapBoxNonAlloc, so at most 64 colliders are examined per
		/// tick.
		/// </summary>
		private readonly Collider[] _overlapBoxResults = new UnityEngine.Collider[64];

		/// <summary>
		/// Capacity in effect: _capacity normally, or the duration passed to ForceActive until the
		/// ability stops.
		/// </summary>
		private float _currentCapacity;
		private ActorEmoteAbility _emoteAbility;
		/// <summary>
		/// Set by ForceActive; while it is set, CanStartAbility and CanStopAbility both return
		/// false, until OnAbilityStopped clears it.
		/// </summary>
		private bool _isForcedActive;

		protected override void InitializeAbility()
		{
			base.InitializeAbility();
			_currentCapacity = _capacity;
			_emoteAbility = GetComponent<ActorEmoteAbility>();
			// The beam starts idle; StopEmitting lets particles already emitted finish instead of
			// clearing them.
			_chantBeam.Stop(true, ParticleSystemStopBehavior.StopEmitting);
		}

		public override bool CanStartAbility()
		{
			// A chant can only begin from a full resource, so a partly refilled one cannot be
			// started.
			return !_isForcedActive && base.CanStartAbility() && (State == ChantResourceState.Full);
		}

		public override bool CanStopAbility()
		{
			// Do not allow chant to stop if force-started through script execution 
			return !_isForcedActive && base.CanStopAbility();
		}

		protected override void OnAbilityStarted()
		{
			// ForceActive has already set Draining and the timer with its own duration; recreating
			// them here would overwrite that duration.
			if (_isForcedActive)
			{
				return;
			}
			
			// Read before State changes: in Full this is _currentCapacity, which becomes the drain
			// time.
			float remainingTime = Remaining;

			State = ChantResourceState.Draining;
			StateTimer = TickTimer.CreateFromSeconds(Runner, remainingTime);

			// Only the client controlling this actor shows the hint.
			if (!HasInputAuthority)
			{
				return;
			}

			// Show hints
			Location location = Actor.Location.Value;

			if (location == Location.Outside || location == Location.Toilet)
			{
				_hypnotizeHint.Show(false);
			}
		}

		public override void Spawned()
		{
			base.Spawned();
			
			if (HasStateAuthority)
			{
				State = ChantResourceState.Full;
				StateTimer = TickTimer.None;
			}
		}

		public override void FixedUpdateNetwork()
		{
			// Only the state authority advances the resource, and only on forward ticks, so
			// resimulated ticks do not repeat the transitions or the hypnotize calls.
			if (!HasStateAuthority || !Runner.IsForward)
			{
				return;
			}

			// In the ritual room the resource is held full every tick, unless a forced chant is
			// running.
			if (Actor.Location.Value == Location.RitualRoom && !_isForcedActive)
			{
				// Reset cooldown instantaneously on Ritual Room
				if (State != ChantResourceState.Full)
				{
					State = ChantResourceState.Full;
					StateTimer = TickTimer.None;
				}
			}
			else
			{
				// Correct incorrect states if ability is forced to repair the state
				if (IsAbilityActive)
				{
					// Turns whatever amount is left into a Draining timer, so an active chant
					// always drains; for example, an active chant found Refilling at 4 of 5 gets a
					// 4 s drain.
					if (State != ChantResourceState.Draining)
					{
						float remainingTime = Remaining;
						State = ChantResourceState.Draining;
						StateTimer = TickTimer.CreateFromSeconds(Runner, remainingTime);
					}
				}
			}
			
			// Refill chant if active
			if (State == ChantResourceState.Refilling)
			{
				// Refill is done. While refilling, nothing below runs, including the drain and
				// target checks.
				if (StateTimer.Expired(Runner))
				{
					State = ChantResourceState.Full;
					StateTimer = TickTimer.None;
				}
				return;
			}
			if (!IsAbilityActive)
			{
				return;
			}

			// Check if empty
			if (State == ChantResourceState.Draining)
			{
				if (StateTimer.Expired(Runner))
				{
					State = ChantResourceState.Empty;
					StateTimer = TickTimer.None;
				}
			}
			
			// Stop ability if empty
			if (State == ChantResourceState.Empty)
			{
				// Stopping goes through OnAbilityStopped, which releases the targets and starts
				// the refill.
				StopAbility();
				return;
			}

			// Do not hypnotize too early
			if (((Runner.Tick - NetworkedAbilityState.StartTick) * Runner.DeltaTime) < _minimumChantDuration)
			{
				return;
			}

			// Detect hypnotizable targets
			DetectTargets(_candidateTargets);

			// Un-hypnotize previous targets no longer within our cone
			foreach (NpcActor actor in _activeTargets)
			{
				if (!_candidateTargets.Contains(actor))
				{
					SetHypnotized(actor, false);
				}
			}
			
			// Hypnotize active targets
			foreach (NpcActor actor in _candidateTargets)
			{
				SetHypnotized(actor, true);
			}

			// Swap so we don't have to re-allocate
			(_activeTargets, _candidateTargets) = (_candidateTargets, _activeTargets);
		}

		protected override void OnAbilityStopped()
		{
			// Clears forced mode and restores the normal capacity before the amount left is
			// computed. Because Remaining clamps to _currentCapacity, a forced chant longer than
			// _capacity reads at most _capacity.
			_isForcedActive = false;
			_currentCapacity = _capacity;

			// Un-hypnotize targets
			foreach (NpcActor actor in _activeTargets)
			{
				SetHypnotized(actor, false);
			}
			
			_activeTargets.Clear();
			
			float current = Remaining;
			// Empty reads 0 and refills the whole capacity; stopping at 3 of 5 with rate 0.25
			// refills 2 units over 8 s.
			if (current >= _currentCapacity)
			{
				State = ChantResourceState.Full;
				StateTimer = TickTimer.None;
			}
			else
			{
				StartRefilling(current);
			}
		}

		private void SetHypnotized(NpcActor actor, bool hypnotized)
		{
			// Skips NPCs that have despawned or are no longer alive, so those that died while
			// targeted are left as they are.
			if (!actor.IsValidNetworkObject() || actor.LifeStatus.LifeState != LifeState.Alive)
			{
				return;
			}

			// Disallow un-hypnotizing suspicious NPCs (once they are suspicious)
			if (actor.Suspicion.SuspicionProfileGroup == SuspicionProfileGroup.Customer)
			{
				actor.SetFlag(NpcBehaviourFlags.Hypnotized, hypnotized);
			}
		}

		private void StartRefilling(float current)
		{
			// This timer length makes Remaining start at current, because delta / rate seconds
			// remaining, times rate, gives back delta.
			float delta = _currentCapacity - current;
			if (delta <= 0f)
			{
				State = ChantResourceState.Full;
				StateTimer = TickTimer.None;
				return;
			}
			
			State = ChantResourceState.Refilling;
			float duration = delta / _refillRate;
			StateTimer = TickTimer.CreateFromSeconds(Runner, duration);
		}

		private void DetectTargets(List<NpcActor> targetList)
		{
			targetList.Clear();
			// The box is centered at the offset in look-origin space (or in this transform's
			// space), uses half extents, and takes the KCC's rotation so it turns with the
			// character.
			int count = Physics.OverlapBoxNonAlloc(
				(_lookOrigin != null ? _lookOrigin : transform).TransformPoint(_overlapBoxOffset),
				_overlapBoxSize * 0.5f, _overlapBoxResults, Actor.KCC.Data.TransformRotation,
				_npcLayerMask.Value);

			for (int i = 0; i < count; i++)
			{
				// Colliders on child objects map to their NpcActor parent, so an NPC with several
				// colliders in the box can be added more than once.
				if (_overlapBoxResults[i]
					.TryGetComponentInParent(out NpcActor actor, includeInactive: false) &&
					actor.LifeStatus.LifeState == LifeState.Alive)
				{
					targetList.Add(actor);
				}
			}
		}

		protected override void OnAbilityStartedRender()
		{
			_expressionController.ActivateExpression(_chantExpression);
			
			// The chant sound follows the emote id currently set on the emote ability.
			_chantingAudioPlayer.Play(_emoteAbility.CurrentEmoteId);
			_chantBeam.Play();
		}

		protected override void OnAbilityStoppedRender()
		{
			_expressionController.ClearExpression(_chantExpression);
			_chantingAudioPlayer.Stop();
			_chantBeam.Stop(true, ParticleSystemStopBehavior.StopEmitting);
		}
		
		public override void Render()
		{
			if (IsAbilityActive)
			{
				// Pitch follows the look direction every frame while chanting.
				_chantingAudioPlayer.UpdatePitch(Actor.KCC.Data.LookDirection, _emoteAbility.CurrentEmoteId);
			}
		}

		public override void UpdateActionContextInfo()
		{
			base.UpdateActionContextInfo();
			// The UI shows a cooldown whenever the resource is not full; the fill is the remaining
			// fraction, so 4 of 5 gives 0.8.
			ContextInfo.IsOnCooldown = State != ChantResourceState.Full;
			ContextInfo.NormalizedCooldown = Mathf.Clamp01(Remaining / _currentCapacity);
		}

		public void ForceActive(float duration)
		{
			// The flag is set before StartAbility so that OnAbilityStarted leaves this state and
			// duration in place.
			_isForcedActive = true;
			_currentCapacity = duration;
			State = ChantResourceState.Draining;
			StateTimer = TickTimer.CreateFromSeconds(Runner, duration);
			StartAbility();
		}

		/// <summary>
		/// Byte-backed so it can be a compact networked property.
		/// </summary>
		public enum ChantResourceState : byte
		{
			Full = 0,
			Draining = 1,
			Refilling = 2,
			Empty = 3
		}
	}
}
