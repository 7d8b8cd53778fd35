/*
 * Shows the god-tinted mist on the local player only while a matching event is running. Both
 * initializing and loading look up the local player's mist effect and report failure when it is
 * missing. Entering Running starts the mist with the event's god, and leaving Running stops it.
 */
using Fusion;
using Bralezo.Scripts.Utils;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Rituals.GodEvents.Mist
{
	public class MistGodEventHandler : BaseGodEventHandler
	{
		[SerializeField] private GenericGodEventConfiguration _mistConfiguration;

		private ActorMistEffect _localMistEffect;

		protected override bool CanInitializeGodEvent(Gods god, GodEventConfiguration eventConfiguration)
		{
			return eventConfiguration == _mistConfiguration;
		}

		protected override bool InitializeGodEvent(RuntimeGodEvent godEvent)
		{
			_localMistEffect = GameManager.LocalPlayer.GetComponentInChildren<ActorMistEffect>();
			return _localMistEffect != null;
		}

		protected override bool LoadGodEvent(RuntimeGodEvent godEvent)
		{
			if (godEvent.EventConfiguration != _mistConfiguration) return false;

			_localMistEffect = GameManager.LocalPlayer.GetComponentInChildren<ActorMistEffect>();
			return _localMistEffect != null;
		}

		public override void OnEnterStateRender(RuntimeGodEvent godEvent, RuntimeGodEventState state)
		{
			if (state != RuntimeGodEventState.Running) return;
			_localMistEffect.StartMistEffect(godEvent.God);
		}

		public override void OnExitStateRender(RuntimeGodEvent godEvent, RuntimeGodEventState state)
		{
			if (state != RuntimeGodEventState.Running) return;
			_localMistEffect.StopMistEffect();
		}
	}
}
