/*
 * Holds one god event's identity, configuration, current state and the tick that state began on,
 * plus the handlers attached to it. Times are derived from ticks: with Runner.Tick at 300,
 * StateStartedTick at 240 and a DeltaTime of 1/60 s, TimeInState is 1 s. StartState changes the
 * state locally and pushes it to the manager. UpdateFromNetworkData overwrites the state, tick and
 * timer from replicated data and leaves the previous-state fields alone.
 */
using Fusion;
using Bralezo.Scripts.Gameplay.Rituals.GodEvents.IngredientDrop;
using Bralezo.Scripts.Utils;
using Bralezo.Scripts.Utils.Network;
using System.Collections.Generic;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Rituals.GodEvents
{
	public class RuntimeGodEvent
	{
		private readonly GodEventManager _manager;
		private readonly List<IGodEventHandler> _handlers = new List<IGodEventHandler>();

		public ushort EventId { get; }

		public int EventStartedTick { get; }

		public float TimeSinceStart => ((int)Runner.Tick - EventStartedTick) * Runner.DeltaTime;

		public RuntimeGodEventState PreviousState { get; private set; }

		/// <summary>
		/// Tracked apart from PreviousState, so render code and simulation each record their own
		/// last-seen state.
		/// </summary>
		public RuntimeGodEventState PreviousRenderState { get; private set; }

		/// <summary>
		/// Also true for Succeeded and Failed, even while the outro is still running before
		/// Finished.
		/// </summary>
		public bool IsInFinishedState =>
			State is RuntimeGodEventState.Succeeded or RuntimeGodEventState.Failed or RuntimeGodEventState.Cancelled
				or RuntimeGodEventState.Finished;

		public RuntimeGodEventState State { get; private set; }

		public float TimeInState => ((int)Runner.Tick - StateStartedTick) * Runner.DeltaTime;

		public int StateStartedTick { get; private set; }

		public NetworkTimer Timer { get; private set; }

		public Vector3 RewardPosition { get; set; }

		public NetworkRunner Runner => _manager.Runner;

		public Gods God { get; }

		public GodEventType EventType => EventConfiguration.EventType;

		public GodEventConfiguration EventConfiguration { get; }

		public IReadOnlyList<IGodEventHandler> Handlers => _handlers;

		public RuntimeGodEvent(GodEventManager manager, ushort eventId, Tick tick, Gods god,
			GodEventConfiguration eventConfiguration)
		{
			_manager = manager;
			EventId = eventId;
			EventStartedTick = tick;
			God = god;
			EventConfiguration = eventConfiguration;
			State = RuntimeGodEventState.Configured;
			PreviousState = RuntimeGodEventState.Configured;
			PreviousRenderState = PreviousState;
			StateStartedTick = EventStartedTick;
			Timer = NetworkTimer.None;
		}

		public void AddHandler(IGodEventHandler handler)
		{
			_handlers.Add(handler);
		}

		public void UpdateFromNetworkData(RuntimeGodEventNetworkData networkData)
		{
			State = networkData.State;
			StateStartedTick = networkData.StateStartedTick;
			Timer = networkData.Timer;
		}

		public void StartState(RuntimeGodEventState state)
		{
			State = state;
			StateStartedTick = _manager.Runner.Tick;
			// Only Running gets a timer, and only when the configuration sets a positive
			// TimeToComplete; every other state clears the timer to None.
			if (state == RuntimeGodEventState.Running && EventConfiguration.TimeToComplete > 0f)
			{
				Timer = NetworkTimer.CreateFromSeconds(Runner, EventConfiguration.TimeToComplete);
			}
			else
			{
				Timer = NetworkTimer.None;
			}
			_manager.UpdateNetworkData(this);
		}

		public void UpdatePreviousRenderState()
		{
			PreviousRenderState = State;
		}

		public void UpdatePreviousState(RuntimeGodEventState previousState)
		{
			PreviousState = previousState;
		}
	}
}
