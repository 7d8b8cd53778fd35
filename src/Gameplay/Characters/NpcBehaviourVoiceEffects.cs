/*
 * Plays and stops voice lines on the NPC when its behaviour flags change. It compares each flags
 * update with the previous value it has seen. Subscriptions live only while the component is
 * enabled. A separate voice event plays on local life-state changes.
 */
using System;
using System.Collections.Generic;
using Bralezo.Scripts.Audio;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.CharacterController.NPC;
using Bralezo.Scripts.Gameplay.Health;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters
{
	public class NpcBehaviourVoiceEffects : ActorComponent<NpcActor>
	{
		[Serializable]
		public class BehaviourVoiceEffect
		{
			public NpcBehaviourFlags Flag;
			public NpcActorVoiceEvent VoiceEvent;
			public bool StopIfFlagRemoved;
			
			/// <summary>
			/// Fires only on the update where Flag goes from cleared to set.
			/// </summary>
			public bool ShouldPlay(NpcBehaviourFlags current, NpcBehaviourFlags previous)
			{
				return current.HasFlag(Flag) && !previous.HasFlag(Flag);
			}
			
			public bool ShouldStop(NpcBehaviourFlags current, NpcBehaviourFlags previous)
			{
				// Stops only when StopIfFlagRemoved is set and the flag has just been cleared.
				return StopIfFlagRemoved && !current.HasFlag(Flag) && previous.HasFlag(Flag);
			}
		}

		[SerializeField, Space] private List<BehaviourVoiceEffect> _effects = new();
		[SerializeField, Tooltip("Played when actor gets knocked out.")] private NpcActorVoiceEvent _knockedOutVoiceEvent;
		
		private NpcBehaviourFlags _previous;

		protected override void OnAwake()
		{
			EnableIfActorSpawned();
		}

		private void OnEnable()
		{
			Actor.BehaviourFlags.Subscribe(OnFlagsChanged);
			Actor.LifeStatus.LifeStateChangedLocal += OnLifeStateChanged;
		}

		private void OnDisable()
		{
			Actor.BehaviourFlags.Unsubscribe(OnFlagsChanged);
			Actor.LifeStatus.LifeStateChangedLocal -= OnLifeStateChanged;
		}

		private void OnLifeStateChanged(LifeStateChangedData lifeStateChanged)
		{
			// The life state carried in the event is not checked, so the knocked-out line plays on
			// every local life-state change.
			Actor.PlayVoiceEvent(_knockedOutVoiceEvent);
		}

		private void OnFlagsChanged(NpcBehaviourFlags current)
		{
			// Order matters: the first effect that plays ends the loop. Effects after it are not
			// checked, not even for stopping. Example: effects [X, Y] where X was just set and Y
			// just cleared; X plays and Y's stop is skipped.
			foreach (BehaviourVoiceEffect effect in _effects)
			{
				if (effect.ShouldPlay(current, _previous))
				{
					Actor.PlayVoiceEvent(effect.VoiceEvent);
					break;
				}

				if (effect.ShouldStop(current, _previous))
				{
					Actor.StopVoiceEvent(effect.VoiceEvent);
				}
			}

			// Updated even after an early break, so any skipped transition is not seen again.
			_previous = current;
		}
	}
}
