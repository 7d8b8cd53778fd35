/*
 * Turns every player's voice into a helium voice while a matching god event is running, and undoes
 * it when the event leaves that state. A configuration matches only if it is the same asset
 * reference as the one assigned here. No per-event data is kept, so initializing always succeeds.
 * Entering Running applies the effect to the players already present and subscribes to
 * PlayerJoined. Leaving Running reverses both, so players who join mid-curse are handled too.
 */
using Fusion;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.Audio.VoiceChat;
using Bralezo.Scripts.Rituals.GodEvents.HeliumCurse;
using Bralezo.Scripts.Utils;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Rituals.GodEvents.HeliumCurse
{
	public class HeliumCurseGodEventHandler : BaseGodEventHandler
	{
		[SerializeField] private GenericGodEventConfiguration _heliumConfiguration;
		[SerializeField] private float _pitchChange = 1.5f;

		protected override bool CanInitializeGodEvent(Gods god, GodEventConfiguration eventConfiguration)
		{
			return eventConfiguration == _heliumConfiguration;
		}

		protected override bool InitializeGodEvent(RuntimeGodEvent godEvent)
		{
			return true;
		}

		protected override bool LoadGodEvent(RuntimeGodEvent godEvent)
		{
			return godEvent.EventConfiguration == _heliumConfiguration;
		}

		public override void OnEnterStateRender(RuntimeGodEvent godEvent, RuntimeGodEventState state)
		{
			if (state != RuntimeGodEventState.Running) return;
			foreach (PlayerActor actor in GameManager.Players.Players)
			{
				SetPlayerHelium(actor, true);
			}

			GameManager.Players.PlayerJoined += GameManager_PlayerJoined;
		}

		public override void OnExitStateRender(RuntimeGodEvent godEvent, RuntimeGodEventState state)
		{
			if (state != RuntimeGodEventState.Running) return;

			// HACK: Rituals will stay active after game manager has shut down, can cause this function to error.
			if (!GameManager.HasInstance) return;

			foreach (PlayerActor actor in GameManager.Players.Players)
			{
				SetPlayerHelium(actor, false);
			}

			GameManager.Players.PlayerJoined -= GameManager_PlayerJoined;
		}

		private void GameManager_PlayerJoined(PlayerActor actor)
		{
			// Late joiners get the effect with isSilent set, unlike the players who were present
			// when the event began.
			SetPlayerHelium(actor, true, true);
		}

		private void SetPlayerHelium(PlayerActor player, bool isHelium, bool isSilent = false)
		{
			// Each part of the effect depends on an optional component on the player's voice
			// speaker; a player without one keeps that part unchanged.
			if (player.VoiceSpeaker.TryGetComponent<VoiceChatLocalPitchSetter>(out var voiceChatPitchSetter))
			{
				if (isHelium)
				{
					voiceChatPitchSetter.SetVoicePitch(_pitchChange, isSilent);
				}
				else
				{
					voiceChatPitchSetter.ResetVoicePitch(isSilent);
				}
			}

			if (player.VoiceSpeaker.TryGetComponent<PlayerVoiceBalloonHead>(out var heliumHead))
			{
				heliumHead.SetBalloonHeadActive(isHelium, isSilent);
			}
		}
	}
}
