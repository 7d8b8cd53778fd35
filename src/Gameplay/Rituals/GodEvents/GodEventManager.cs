/*
 * Decides on the state authority when god events launch, picks the god and event through a
 * GodEventSelector weighted by callbacks defined here, and drives each RuntimeGodEvent's states in
 * FixedUpdateNetwork while telling its handlers about enter, exit and update. Active events are
 * mirrored into a networked dictionary keyed by event id, and OnActiveGodEventsChangedRender
 * builds or refreshes local RuntimeGodEvent objects from it. Finished events are queued in
 * _finishedGodEvents and leave the active list only in Render, after their handlers get render
 * exit and removal calls. Game state changes cancel events and switch random spawning on or off.
 */
using System.Collections.Generic;
using System.Linq;
using Fusion;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.Gameplay.Locations;
using Bralezo.Scripts.Systems;
using Bralezo.Scripts.Utils;
using Bralezo.Scripts.Utils.Extensions;
using Bralezo.Scripts.Utils.Network;
using UnityEngine;
using static Bralezo.Scripts.GameStateManager;
using static Bralezo.Scripts.Utils.Extensions.ObjectExtensions;

namespace Bralezo.Scripts.Gameplay.Rituals.GodEvents
{
    [NetworkBehaviourWeaved(80)]
    public partial class GodEventManager : NetworkBehaviour
    {
        #region Fields

        [SerializeField]
        private float _minDelayBeforeFirstGodEvent = 60f;

        [SerializeField]
        private float _maxDelayBeforeFirstGodEvent = 120f;

        [SerializeField]
        private float _minDelayBetweenGodEvents = 120f;

        [SerializeField]
        private float _maxDelayBetweenGodEvents = 240f;

        /// <summary>
        /// Local runtime objects for the events in the networked dictionary; on the authority
        /// filled by TryLaunchGodEvent, otherwise built from network data.
        /// </summary>
        private readonly List<RuntimeGodEvent> _activeGodEvents = new();
        private readonly List<RuntimeGodEvent> _finishedGodEvents = new();
        /// <summary>
        /// Total launches per configuration since ConfigureGodEventSelector ran.
        /// </summary>
        private readonly Dictionary<GodEventConfiguration, int> _eventsCalled = new();
        /// <summary>
        /// Launch counts relative to the least launched configuration; this, not the total, feeds
        /// the probability decay.
        /// </summary>
        private readonly Dictionary<GodEventConfiguration, int> _probabilityEventsCalled = new();
        /// <summary>
        /// Configurations launched since the last RitualSelection state; used to push repeats to
        /// the lowest weight and to pick the longer spawn delay.
        /// </summary>
        private readonly List<GodEventConfiguration> _eventsThisRitual = new();
        private readonly GodEventSelector _godEventSelector = new();

        /// <summary>
        /// Id of the last successfully launched event; the next launch uses this plus one, wrapping
        /// as a ushort.
        /// </summary>
        private ushort _godEventId;

        [WeaverGenerated]
        [DefaultForProperty(nameof(ActiveGodEventsNetworkData), 0, 80)]
        [DrawIf("IsEditorWritable", true, CompareOperator.Equal, DrawIfMode.ReadOnly)]
        private SerializableDictionary<ushort, RuntimeGodEventNetworkData> _ActiveGodEventsNetworkData;

        /// <summary>
        /// Holds at most MaxActiveGodEvents entries; every change runs
        /// OnActiveGodEventsChangedRender.
        /// </summary>
        [Networked, Capacity(MaxActiveGodEvents), OnChangedRender(nameof(OnActiveGodEventsChangedRender))]
        private NetworkDictionary<ushort, RuntimeGodEventNetworkData> ActiveGodEventsNetworkData { get; }

        private bool _spawnGodEvents;
        private TickTimer _spawnGodEventTimer = TickTimer.None;

        #endregion

        #region Properties

        /// <summary>
        /// Stays true for finished events until Render removes them, which also holds back random
        /// spawning.
        /// </summary>
        public bool IsGodEventBusy => ActiveGodEvents.Count > 0;
        public const int MaxActiveGodEvents = 3;
        public IReadOnlyList<RuntimeGodEvent> ActiveGodEvents => _activeGodEvents;

        #endregion

        #region NetworkBehaviour Methods

        public override void Spawned()
        {
            // Runs the network sync once when the game is ready to start, so events already
            // present in the dictionary get local objects.
            GameManager.OnGameReadyToStart.ExecuteOnce(OnActiveGodEventsChangedRender);

            if (HasStateAuthority)
            {
                GameManager.Instance.GameStateManager.CurrentGameState.Subscribe(OnGameStateChanged, true);
                ConfigureGodEventSelector();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Only configurations with a positive initial weight and at least one allowed god are
        /// loaded. Each starts with a count of 0 so the minimum taken in RegisterEventCalled
        /// includes never-launched events.
        /// </summary>
        private void ConfigureGodEventSelector()
        {
            _eventsCalled.Clear();
            _probabilityEventsCalled.Clear();

            _godEventSelector.SetGodProbabilityCallback(GetGodProbability);
            _godEventSelector.SetEventProbabilityCallback(GetEventProbability);

            var eventConfigs = GameManager.Instance.ResourceBank.GetAllResources<GodEventConfiguration>()
                                          .Where(eventConfig => eventConfig.InitialProbability > 0 && eventConfig.PossibleGods != GodFlags.None)
                                          .ToList();

            _godEventSelector.LoadPossibleEvents(eventConfigs);

            foreach (GodEventConfiguration godEventConfiguration in eventConfigs)
            {
                _eventsCalled[godEventConfiguration] = 0;
            }
        }

        /// <summary>
        /// A god with an active event gets weight 0 and the current god weight 1; others get (2 -
        /// r)^2, where r is the god's completed rituals over completed rituals plus one. Example: 1
        /// of 3 completed gives r = 0.25 and weight 3.0625; a god with none gets 4.
        /// </summary>
        private float GetGodProbability(Gods god)
        {
            if (_activeGodEvents.Any(ge => ge.God == god))
                return 0;

            if (GameManager.God.CurrentGod.Value == god)
                return 1;

            var godProgress = GameManager.God.GetGodProgress(god);
            float averageRitualCompletionPercentage = (float)godProgress.RitualsCompleted / (GameManager.Ritual.CompletedRitualsCount + 1);
            return Mathf.Pow(2 - averageRitualCompletionPercentage, 2);
        }

        /// <summary>
        /// Order matters: an active configuration is excluded outright, one already launched this
        /// ritual gets the floor weight, and otherwise the decay uses its relative call count.
        /// </summary>
        private float GetEventProbability(GodEventConfiguration eventConfiguration)
        {
            if (_activeGodEvents.Any(ge => ge.EventConfiguration == eventConfiguration))
                return 0;

            if (_eventsThisRitual.Contains(eventConfiguration))
                return GodEventConfiguration.LowestProbability;

            int timesCalled = _probabilityEventsCalled.GetValueOrDefault(eventConfiguration, 0);

            return eventConfiguration.GetProbability(timesCalled);
        }

        public override void Despawned(NetworkRunner runner, bool hasState) =>
            GameManager.Instance.GameStateManager.CurrentGameState.Unsubscribe(OnGameStateChanged);

        /// <summary>
        /// RitualSelection cancels everything and starts a fresh ritual list; other states cancel
        /// only events whose CancelOnGameState matches. Random spawning runs only during
        /// RitualInProgress from the second ritual on, and the pending timer is dropped when it is
        /// switched off.
        /// </summary>
        private void OnGameStateChanged(GameState gameState)
        {
            if (gameState == GameState.RitualSelection)
            {
                CancelGodEvents();
                _eventsThisRitual.Clear();
            }
            else
            {
                CancelGodEvents(gameState);
            }

            _spawnGodEvents = gameState == GameState.RitualInProgress && GameManager.Ritual.CurrentRitualNumber > 1;

            if (!_spawnGodEvents && _spawnGodEventTimer.IsRunning)
                _spawnGodEventTimer = TickTimer.None;
        }

        /// <summary>
        /// GameState.None cancels every unfinished event. This only starts the Cancelled state;
        /// removal happens later once the event reaches Finished.
        /// </summary>
        public void CancelGodEvents(GameState gameState = GameState.None)
        {
            foreach (var godEvent in _activeGodEvents)
            {
                bool cancelEvent = gameState == GameState.None || godEvent.EventConfiguration.CancelOnGameState == gameState;

                if (!godEvent.IsInFinishedState && cancelEvent)
                    godEvent.StartState(RuntimeGodEventState.Cancelled);
            }
        }

        /// <summary>
        /// Returns false without state authority, when no valid player is Outside, when no god or
        /// event can be picked, or when the god already has an active event. Passing a god or
        /// configuration skips the selector for that step.
        /// </summary>
        public bool TryLaunchGodEvent(Gods god = Gods.None,
                                      GodEventConfiguration godEventConfig = null)
        {
            if (!HasStateAuthority) return false;
            if (!GameManager.Players.Players.Any(p => p.IsValidNetworkObject() && p.Location.Value == Location.Outside)) return false;

            if (god == Gods.None)
                god = _godEventSelector.SelectRandomGod();

            if (god == Gods.None)
                return false;

            if (godEventConfig == null)
                godEventConfig = _godEventSelector.SelectRandomEvent(god, GameManager.Ritual.CurrentRitualNumber);

            if (godEventConfig == null)
                return false;

            // Needed because a god passed in by the caller never went through the zero weight for
            // busy gods.
            if (_activeGodEvents.Any(godEvent => godEvent.God == god))
                return false;

            // The new id is stored only on success, so a rejected launch leaves it to be reused.
            ushort godEventId = (ushort)(_godEventId + 1);
            Debug.Log($"Trying to launch God event:  {godEventId} - {god} - {godEventConfig.name}");

            var godEvent = new RuntimeGodEvent(this, godEventId, Runner.Tick, god, godEventConfig);
            var configurationEvent = new ConfigureGodEvent(godEvent, ConfigureGodEvent.Mode.Configuration);
            // Listeners attach handlers and can mark the event invalid; on rejection the loop
            // below gives attached handlers OnRemove so they drop per-event state.
            configurationEvent.Publish();

            if (configurationEvent.IsValid)
            {
                RegisterEventCalled(godEventConfig);

                _godEventId = godEventId;
                _activeGodEvents.Add(godEvent);

                ActiveGodEventsNetworkData.Set(godEvent.EventId, CreateNetworkData(godEvent));

                Debug.Log($"God Event launched: {god} - {godEventConfig.name}");

                return true;
            }

            foreach (var handler in godEvent.Handlers)
                handler.OnRemove(godEvent);

            return false;
        }

        /// <summary>
        /// Example: totals A=3, B=1, C=1 become relative counts 2, 0, 0, so only how far a
        /// configuration is ahead of the least used one reduces its weight.
        /// </summary>
        private void RegisterEventCalled(GodEventConfiguration godEventConfig)
        {
            _eventsThisRitual.AddUnique(godEventConfig);

            int value = _eventsCalled.GetValueOrDefault(godEventConfig, 0);
            _eventsCalled[godEventConfig] = value + 1;

            int minEventCalls = _eventsCalled.Values.Min();

            _probabilityEventsCalled.Clear();

            foreach ((GodEventConfiguration eventConfig, int timesCalled) in _eventsCalled)
            {
                _probabilityEventsCalled[eventConfig] = timesCalled - minEventCalls;
            }
        }

        /// <summary>
        /// A request for Finished is turned into Succeeded. Acts on the god's first active event,
        /// of which launches allow only one.
        /// </summary>
        public void TransitionGodEvent(Gods god, RuntimeGodEventState eventState)
        {
            if (!HasStateAuthority || god == Gods.None) return;

            var godEvent = _activeGodEvents.FirstOrDefault(godEvent => godEvent.God == god);

            if (godEvent == null)
                return;

            var destinationState = eventState == RuntimeGodEventState.Finished
                ? RuntimeGodEventState.Succeeded
                : eventState;

            godEvent.StartState(destinationState);
        }

        /// <summary>
        /// EventStartedTick is the current tick, the same tick given to the RuntimeGodEvent in
        /// TryLaunchGodEvent.
        /// </summary>
        private RuntimeGodEventNetworkData CreateNetworkData(RuntimeGodEvent godEvent) =>
            new()
            {
                EventStartedTick = Runner.Tick,
                EventId = godEvent.EventId,
                God = godEvent.God,
                EventConfigurationId = godEvent.EventConfiguration.ToNetworkResourceId(),
                State = godEvent.State,
                StateStartedTick = godEvent.StateStartedTick,
                Timer = godEvent.Timer
            };

        /// <summary>
        /// Reads, edits and writes back the whole entry; expects the event id to already be in the
        /// dictionary.
        /// </summary>
        public void UpdateNetworkData(RuntimeGodEvent godEvent)
        {
            var data = ActiveGodEventsNetworkData.Get(godEvent.EventId);
            data.State = godEvent.State;
            data.StateStartedTick = godEvent.StateStartedTick;
            data.Timer = godEvent.Timer;
            ActiveGodEventsNetworkData.Set(godEvent.EventId, data);
        }

        /// <summary>
        /// For each unfinished event: apply automatic transitions, then give handlers exit and
        /// enter calls if the state differs from last tick, or a fixed update otherwise.
        /// </summary>
        public override void FixedUpdateNetwork()
        {
            if (!HasStateAuthority) return;

            CheckSpawnRandomGodEvent();

            foreach (var godEvent in _activeGodEvents)
            {
                if (godEvent.State != RuntimeGodEventState.Finished)
                {
                    switch (godEvent.State)
                    {
                        // A configured event moves straight to Intro.
                        case RuntimeGodEventState.Configured:
                            godEvent.StartState(RuntimeGodEventState.Intro);
                            break;
                        case RuntimeGodEventState.Running:
                            if (godEvent.Timer.Expired(Runner))
                            {
                                // On timeout a Challenge fails and every other event type
                                // succeeds.
                                var destinationState = godEvent.EventType == GodEventType.Challenge
                                    ? RuntimeGodEventState.Failed
                                    : RuntimeGodEventState.Succeeded;

                                godEvent.StartState(destinationState);
                            }

                            break;
                    }

                    // Captured before handlers run, so a state a handler starts is compared
                    // against this one on the next tick.
                    var currentState = godEvent.State;
                    var previousState = godEvent.PreviousState;
                    foreach (var handler in godEvent.Handlers)
                    {
                        if (currentState != previousState)
                        {
                            handler.OnExitState(godEvent, previousState);
                            handler.OnEnterState(godEvent, currentState);
                        }
                        else
                        {
                            handler.OnFixedUpdate(godEvent, currentState);
                        }
                    }

                    // Reaching Finished removes the network entry, queues the event for removal in
                    // Render and gives handlers an extra OnExitState. The outer state check skips
                    // it on later ticks.
                    if (godEvent.State == RuntimeGodEventState.Finished)
                    {
                        ActiveGodEventsNetworkData.Remove(godEvent.EventId);
                        _finishedGodEvents.AddUnique(godEvent);

                        foreach (var handler in godEvent.Handlers)
                            handler.OnExitState(godEvent, currentState);
                    }

                    godEvent.UpdatePreviousState(currentState);
                }
            }
        }

        /// <summary>
        /// No timer runs while any event is active. Once expired, the timer is kept until a launch
        /// succeeds, so TryLaunchGodEvent is retried on every tick.
        /// </summary>
        private void CheckSpawnRandomGodEvent()
        {
            if (!_spawnGodEvents || IsGodEventBusy || Object.SkipCurrentTick())
                return;

            if (!_spawnGodEventTimer.IsRunning)
            {
                // Example with defaults: the first event of a ritual waits 60 to 120 seconds,
                // later ones 120 to 240.
                float delay = _eventsThisRitual.Count > 0
                    ? Random.Range(_minDelayBetweenGodEvents, _maxDelayBetweenGodEvents)
                    : Random.Range(_minDelayBeforeFirstGodEvent, _maxDelayBeforeFirstGodEvent);

                Debug.Log($"Spawning random god event in {delay} seconds");
                _spawnGodEventTimer = TickTimer.CreateFromSeconds(Runner, delay);
            }

            if (_spawnGodEventTimer.Expired(Runner) && TryLaunchGodEvent())
                _spawnGodEventTimer = TickTimer.None;
        }

        /// <summary>
        /// Render-side mirror of the tick loop, comparing against PreviousRenderState.
        /// </summary>
        public override void Render()
        {
            foreach (var godEvent in _activeGodEvents)
            {
                foreach (var handler in godEvent.Handlers)
                {
                    if (godEvent.State != godEvent.PreviousRenderState)
                    {
                        handler.OnExitStateRender(godEvent, godEvent.PreviousRenderState);
                        handler.OnEnterStateRender(godEvent, godEvent.State);
                    }
                    else
                    {
                        handler.OnRender(godEvent, godEvent.State);
                    }
                }

                godEvent.UpdatePreviousRenderState();
            }

            RemoveFinishedGodEvents();
        }

        /// <summary>
        /// Handlers get a render exit and OnRemove before the event leaves the active list.
        /// </summary>
        private void RemoveFinishedGodEvents()
        {
            foreach (var godEvent in _finishedGodEvents)
            {
                foreach (var handler in godEvent.Handlers)
                {
                    handler.OnExitStateRender(godEvent, godEvent.State);
                    handler.OnRemove(godEvent);
                }

                _activeGodEvents.Remove(godEvent);
            }

            _finishedGodEvents.Clear();
        }

        /// <summary>
        /// The first pass queues local events whose id left the dictionary for removal in Render.
        /// The second creates local events for new ids in LoadExisting mode, then copies state from
        /// the network entry; a failed load is skipped and tried again on the next change.
        /// </summary>
        private void OnActiveGodEventsChangedRender()
        {
            foreach (var godEvent in _activeGodEvents)
            {
                if (!ActiveGodEventsNetworkData.ContainsKey(godEvent.EventId))
                    _finishedGodEvents.AddUnique(godEvent);
            }

            foreach (var data in ActiveGodEventsNetworkData)
            {
                var networkData = data.Value;
                var godEvent = _activeGodEvents.FirstOrDefault(ge => ge.EventId == networkData.EventId);
                if (godEvent == null)
                {
                    godEvent = new RuntimeGodEvent(this,
                                                   networkData.EventId,
                                                   networkData.EventStartedTick,
                                                   networkData.God,
                                                   GameManager.GetResource<GodEventConfiguration>(networkData.EventConfigurationId));

                    var configurationEvent = new ConfigureGodEvent(godEvent, ConfigureGodEvent.Mode.LoadExisting);
                    configurationEvent.Publish();

                    if (!configurationEvent.IsValid)
                    {
                        Debug.LogError($"Could not load existing god event {networkData.EventId} ! This should not happen :(");

                        continue;
                    }

                    _activeGodEvents.Add(godEvent);
                }

                godEvent.UpdateFromNetworkData(networkData);
            }
        }
        #endregion
    }
}
