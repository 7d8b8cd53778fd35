/*
 * Plays networked emotes picked by the local player and drives the animator while one is active.
 * The chosen id travels from LocalWantedEmoteId through the network input. ReadInput acts on a
 * changed nonzero id: it stops the emote if the id matches the current one, and starts the new one
 * otherwise. CurrentEmoteId is networked. The ability stops and clears it once the character is no
 * longer grounded, still and standing.
 */
using System.Collections.Generic;
using Fusion;
using Bralezo.Scripts.Gameplay.UI.PlayerActions;
using Bralezo.Scripts.Input;
using Bralezo.Scripts.Gameplay.Health;
using UnityEngine;

namespace Bralezo.Scripts.CharacterController.Abilities.Emote
{
	/// <summary>
	/// Handles local player's emotes. Not to be confused with character avatar expressions.
	/// </summary>
	public class ActorEmoteAbility : ActorAbilityBase, IActorNetworkInputWriter, IActorNetworkInputReader,
		IPlayerActionContextInfoProvider
	{
		private PlayerActionContextInfo ContextInfo { get; } = new();

		[SerializeField]
		private InputActionConfig _inputActionConfig;

		[SerializeField]
		private PlayerActionContextInfoSettings _actionContextInfoSettings;

		/// <summary>
		/// Id zero means no emote; ReadInput ignores it, and stopping resets to it.
		/// </summary>
		private const ushort NoEmoteId = 0;
		/// <summary>
		/// The 0.1 speed threshold tolerates tiny drift; a speed of exactly 0.1 still counts as
		/// still.
		/// </summary>
		public bool AllowedToEmote => Actor.KCC.Data.IsGrounded && Actor.KCC.Data.RealSpeed <= 0.1f && !Actor.IsCrouching;
		
		/// <summary>
		/// Only written on the input authority; WriteInput sends it every tick.
		/// </summary>
		public ushort LocalWantedEmoteId { get; private set; }

		[SerializeField]
		[Tooltip("Value to set when ability is active.")]
		private int _abilityParameterValue = 9;
		
		[SerializeField]
		[Tooltip("Parameter to set when the ability is active.")]
		private AnimatorParameter _abilityParameter;

		[SerializeField]
		[Tooltip("Parameter to set with the interactable animator id.")]
		private AnimatorParameter _emoteParameter;

		/// <summary>
		/// The change callback updates the animator when the id switches while an emote keeps
		/// playing.
		/// </summary>
		[Networked, OnChangedRender(nameof(OnCurrentEmoteIdChangedRender))]
		public ushort CurrentEmoteId { get; set; }

		public override bool CanStartAbility()
		{
			return base.CanStartAbility() && AllowedToEmote;
		}

		protected override void InitializeAbility()
		{
			_actionContextInfoSettings.InitializeMissingLabels();

			ContextInfo.Provider = this;
			ContextInfo.InputActionConfig = _inputActionConfig;
			// The entry starts hidden until the first UpdateActionContextInfo picks a real style.
			_actionContextInfoSettings.Apply(ContextInfo, PlayerActionContextInfoStyle.Hidden);
		}

		public void RegisterActionContextInfo(List<PlayerActionContextInfo> contextInfoList)
		{
			if (_actionContextInfoSettings.ShowContextInfo)
			{
				contextInfoList.Add(ContextInfo);
			}
		}
		
		public void UpdateActionContextInfo()
		{
			_actionContextInfoSettings.Apply(ContextInfo, GetActionContextInfoDisplayStyle());
		}
		
		private PlayerActionContextInfoStyle GetActionContextInfoDisplayStyle()
		{
			// Checked in order: a dead actor hides the entry, and an active emote shows Active
			// before the start rules are checked.
			if (Actor.LifeStatus.LifeState != LifeState.Alive)
			{
				return PlayerActionContextInfoStyle.Hidden;
			}
			
			if (IsAbilityActive)
			{
				return PlayerActionContextInfoStyle.Active;
			}

			if (CanStartAbility())
			{
				return PlayerActionContextInfoStyle.Possible;
			}
			
			return PlayerActionContextInfoStyle.Impossible;
		}

		public void SetEmoteInput(ushort id)
		{
			if (HasInputAuthority)
			{
				LocalWantedEmoteId = id;
			}
		}

		public void ResetEmoteInput()
		{
			SetEmoteInput(NoEmoteId);
		}

		public void WriteInput(ref ActorNetworkInput input)
		{
			input.EmoteId = LocalWantedEmoteId;
		}		
		
		public void ReadInput(ActorNetworkInput current, ActorNetworkInput previous)
		{
			// Only transitions count, so a held id is handled once, on the tick it first differs
			// from the previous input. For example, previous 0 and current 3 with no emote playing
			// starts emote 3; a later change to 5 switches to emote 5.
			bool emoteIdChanged = current.EmoteId != previous.EmoteId;
			bool isValidEmoteId = current.EmoteId != NoEmoteId;
			if (emoteIdChanged && isValidEmoteId)
			{
				bool isSameAsCurrentEmote = current.EmoteId == CurrentEmoteId;
				if (isSameAsCurrentEmote)
				{
					StopAbility();
				}
				else
				{
					// Set before the start attempt, so the render callbacks see the new id; if the
					// start fails the id is cleared again.
					CurrentEmoteId = current.EmoteId;
					TryStartAbility();
					// A failed start leaves no id set and clears the local choice, so picking the
					// same emote again registers as a change.
					if (!IsAbilityActive)
					{
						CurrentEmoteId = NoEmoteId;
						ResetEmoteInput();
					}
				}
			}
		}
		
		public override void FixedUpdateNetwork()
		{
			if (!IsAbilityActive)
			{
				return;
			}

			// Stop emote if character becomes in an invalid state (in air, running or crouching)
			if (!AllowedToEmote)
			{
				StopAbility();
				return;
			}
		}

		protected override void OnAbilityStopped()
		{
			CurrentEmoteId = NoEmoteId;
			// Clearing the wanted id lets the same emote be chosen again later as a new change.
			ResetEmoteInput();
		}

		protected override void OnAbilityStartedRender()
		{
			_abilityParameter.Set(Actor.Animator, _abilityParameterValue);
			_emoteParameter.Set(Actor.Animator, (int) CurrentEmoteId);
		}

		protected override void OnAbilityStoppedRender()
		{
			_abilityParameter.ResetToDefault(Actor.Animator);
			_emoteParameter.ResetToDefault(Actor.Animator);
		}
		
		private void OnCurrentEmoteIdChangedRender()
		{
			// When no emote is active, OnAbilityStartedRender sets the parameter instead.
			if (!IsAbilityActive)
			{
				return;
			}
			
			_emoteParameter.Set(Actor.Animator, (int) CurrentEmoteId);
		}
	}
}
