/*
 * Attaches itself to each configured god event and keeps one action timeline per event id. The
 * timeline is created when the event is configured and dropped when the event is removed.
 * Simulation callbacks do the real work: entering Succeeded or Failed deactivates the god and
 * publishes the reward or punishment, and later fixed updates drive the timeline by the time spent
 * in that state. Render callbacks only show the popup message. Cancelled takes a shortcut, with no
 * reward and no outro wait.
 */
using System.Collections.Generic;
using UnityEngine;
using Fusion;
using Bralezo.Scripts.Gameplay.GameEvents;
using Bralezo.Scripts.Menus.Popups;
using Bralezo.Scripts.Utils;
using Bralezo.Scripts.Utils.Network;

namespace Bralezo.Scripts.Gameplay.Rituals.GodEvents
{
	/// <summary>
	/// Runs the closing sequence of a god event once it has succeeded or failed: the reward or the
	/// punishment is granted and its message shown, the weather reverts after a delay, and after the
	/// total outro duration the event is moved to Finished.
	/// </summary>
	public class OutroGodEventHandler : NetworkBehaviour, IGodEventHandler
	{
		[SerializeField] private PopupMessage _failMessage;
		[SerializeField] private RitualRewardConfiguration _punishment;
		[SerializeField] private PopupMessage _successMessage;
		[SerializeField] private RitualRewardConfiguration _reward;

		[SerializeField, Tooltip("Time before weather starts changing back.")]
		private float _weatherTransitionDelay = 5f;

		[SerializeField] private float _weatherTransitionDuration = 3f;

		[SerializeField, Tooltip("Time before event is officially finished.")]
		private float _totalOutroDuration = 10f;

		/// <summary>
		/// Keyed by event id, and filled only for events configured outside a possibility check.
		/// </summary>
		private readonly Dictionary<ushort, NetworkActionTimeline> _outroTimelines = new();

		private void OnEnable()
		{
			GameEvent.AddListener<ConfigureGodEvent>(OnConfigureGodEvent);
		}

		private void OnDisable()
		{
			GameEvent.RemoveListener<ConfigureGodEvent>(OnConfigureGodEvent);
		}

		private void OnConfigureGodEvent(ConfigureGodEvent configureGodEvent)
		{
			// A possibility check gets neither this handler nor a timeline.
			if (configureGodEvent.ConfigurationMode == ConfigureGodEvent.Mode.PossibilityCheck) return;
			configureGodEvent.GodEvent.AddHandler(this);
			// Assigning by index replaces any timeline still stored under the same id.
			_outroTimelines[configureGodEvent.GodEvent.EventId] = CreateOutroTimeline(configureGodEvent.GodEvent);
		}

		public void OnRemove(RuntimeGodEvent godEvent)
		{
			_outroTimelines.Remove(godEvent.EventId);
		}

		private NetworkActionTimeline CreateOutroTimeline(RuntimeGodEvent godEvent)
		{
			var timeline = new NetworkActionTimeline();
			// Both actions are timed from entering Succeeded or Failed, because TimeInState is the
			// clock the timeline is fed. With the defaults, the weather starts reverting at 5 s,
			// over 3 s, and the event finishes at 10 s.
			timeline.OnUpdate(_weatherTransitionDelay, () =>
			{
				GameManager.God.GodWeather.DeactivateWeather(godEvent.God, _weatherTransitionDuration);
			}).OnUpdate(_totalOutroDuration, () =>
			{
				godEvent.StartState(RuntimeGodEventState.Finished);
			});
			return timeline;
		}

		public void OnEnterState(RuntimeGodEvent godEvent, RuntimeGodEventState state)
		{
			if (state == RuntimeGodEventState.Cancelled)
			{
				// Cancellation skips both the reward and the timeline: the weather starts
				// reverting, and Finished follows in the same call.
				GameManager.God.BigGodsManager.DeactivateGod(godEvent.God, GetGodDeactivationReason(godEvent, state));
				GameManager.God.GodWeather.DeactivateWeather(godEvent.God, _weatherTransitionDuration);
				godEvent.StartState(RuntimeGodEventState.Finished);
				return;
			}

			if (state is not (RuntimeGodEventState.Succeeded or RuntimeGodEventState.Failed)) return;

			GameManager.God.BigGodsManager.DeactivateGod(godEvent.God, GetGodDeactivationReason(godEvent, state));
			bool succeeded = state == RuntimeGodEventState.Succeeded;
			new GrantRewardEvent
			{
				God = godEvent.God,
				Reward = succeeded ? _reward : _punishment,
				RewardType = succeeded ? RewardType.Reward : RewardType.Punishment,
				Position = godEvent.RewardPosition,
			}.Publish();
			// Resetting to the current time in the state, rather than to zero, keeps the timeline
			// aligned with TimeInState, which is the value OnFixedUpdate feeds it.
			_outroTimelines[godEvent.EventId].ResetToTime(godEvent.TimeInState);
		}

		private BigGodsManager.GodDeactivationReason GetGodDeactivationReason(RuntimeGodEvent godEvent,
			RuntimeGodEventState state)
		{
			return state switch
			{
				RuntimeGodEventState.Cancelled => BigGodsManager.GodDeactivationReason.EventCancelled,
				RuntimeGodEventState.Succeeded => godEvent.EventType == GodEventType.Curse
					? BigGodsManager.GodDeactivationReason.CurseFinished
					: BigGodsManager.GodDeactivationReason.ChallengeCompleted,
				RuntimeGodEventState.Failed => BigGodsManager.GodDeactivationReason.ChallengeFailed,
				_ => BigGodsManager.GodDeactivationReason.None,
			};
		}

		public void OnFixedUpdate(RuntimeGodEvent godEvent, RuntimeGodEventState state)
		{
			if (state is not (RuntimeGodEventState.Succeeded or RuntimeGodEventState.Failed)) return;
			_outroTimelines[godEvent.EventId].Update(godEvent.TimeInState);
		}

		public void OnEnterStateRender(RuntimeGodEvent godEvent, RuntimeGodEventState state)
		{
			if (state == RuntimeGodEventState.Failed) _failMessage.Show(godEvent.God);
			else if (state == RuntimeGodEventState.Succeeded) _successMessage.Show(godEvent.God);
		}
	}
}
