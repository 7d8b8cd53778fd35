/*
 * Attaches itself to every god event being configured or loaded and plays its intro. Entering
 * Intro starts the god's weather and activates the god, and a per-event timeline then drives
 * camera shake, earthquake sounds, the start voice line, the popup and an impact shake, and moves
 * the event to Running after _totalIntroDuration. Timelines are keyed by event id, created in
 * OnConfigureGodEvent and dropped in OnRemove. Tick callbacks advance the timeline's update
 * actions and render callbacks play its presentation actions; leaving any state stops the
 * sustained shake and sounds.
 */
using System.Collections.Generic;
using Fusion;
using GodspearP.SceneTransitions;
using Bralezo.Scripts.Audio;
using Bralezo.Scripts.CharacterController.PlayerCamera;
using Bralezo.Scripts.Gameplay.GameEvents;
using Bralezo.Scripts.Menus.Popups;
using Bralezo.Scripts.Menus.Popups.Implementations;
using Bralezo.Scripts.Utils;
using Bralezo.Scripts.Utils.Network;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Rituals.GodEvents
{
    [NetworkBehaviourWeaved(0)]
    public class IntroGodEventHandler : NetworkBehaviour, IGodEventHandler
    {
        [SerializeField]
        private float _weatherTransitionDuration = 5f,
                      _voiceLineDelay = 5f,
                      _popupMessageDelay = 5f,
                      _curseUnleashedImpactDelay = 5f,
                      _totalIntroDuration = 7f;

        [SerializeField]
        private PopupMessage _eventAnnouncement;

        [SerializeField]
        private List<BaseSoundEvent> _earthquakeSounds;

        /// <summary>
        /// One timeline per event id; the state callbacks look up the entry created in
        /// OnConfigureGodEvent.
        /// </summary>
        private readonly Dictionary<ushort, NetworkActionTimeline> _introTimelines = new Dictionary<ushort, NetworkActionTimeline>();

        private GodFlags _activeGods;

        #region MonoBehaviour Methods

        private void OnEnable()
        {
            GameEvent.AddListener<ConfigureGodEvent>(OnConfigureGodEvent);
        }

        private void OnDisable()
        {
            GameEvent.RemoveListener<ConfigureGodEvent>(OnConfigureGodEvent);
        }

        /// <summary>
        /// PossibilityCheck events carry only a god, so only Configuration and LoadExisting attach
        /// this handler and build a timeline. This handler never marks an event invalid.
        /// </summary>
        private void OnConfigureGodEvent(ConfigureGodEvent configureGodEvent)
        {
            if (configureGodEvent.ConfigurationMode != ConfigureGodEvent.Mode.PossibilityCheck)
            {
                configureGodEvent.GodEvent.AddHandler(this);
                _introTimelines[configureGodEvent.GodEvent.EventId] = CreateIntroTimeline(configureGodEvent.GodEvent);
            }
        }

        #endregion

        public void OnRemove(RuntimeGodEvent godEvent) => _introTimelines.Remove(godEvent.EventId);

        /// <summary>
        /// Times are seconds into the Intro state, read from TimeInState. The instance id pairs the
        /// sustained shake's start with its stop.
        /// </summary>
        private NetworkActionTimeline CreateIntroTimeline(RuntimeGodEvent godEvent)
        {
            var timeline = new NetworkActionTimeline();
            // The update action is what moves the event out of Intro, 7 seconds in by default.
            timeline.OnUpdate(_totalIntroDuration, () => { godEvent.StartState(RuntimeGodEventState.Running); })
                    .OnRender(0, 1, () =>
                    {
                        _eventAnnouncement.Show(false);
                        new StartPlayerCameraSustainedShakeEvent(PlayerCameraShakePreset.GodEventAnnouncement, GetInstanceID(), Vector3.zero).Publish();

                        foreach (var earthquakeSound in _earthquakeSounds)
                            earthquakeSound?.Play();
                    })
                    .OnRender(_voiceLineDelay, () => { GameManager.God.BigGodsManager.PlayVoiceLine(godEvent.EventConfiguration.EventStartVoiceLine, godEvent.God); })
                    .OnRender(_popupMessageDelay, true, () => { PopupManager.OpenPopup(PopupType.GodEvent, new GodEventPopupOpenData() { Message = godEvent.EventConfiguration.Title, God = godEvent.God }); })
                    .OnRender(_curseUnleashedImpactDelay, true, () =>
                    {
                        new StopPlayerCameraSustainedShakeEvent(GetInstanceID()).Publish();

                        foreach (var earthquakeSound in _earthquakeSounds)
                            earthquakeSound?.Stop();

                        new PlayerCameraShakeEvent(PlayerCameraShakePreset.CurseUnleashed).Publish();
                    });

            return timeline;
        }

        #region IGodEventHandler Implementation

        public void OnEnterState(RuntimeGodEvent godEvent,
                                 RuntimeGodEventState state)
        {
            if (state != RuntimeGodEventState.Intro) return;

            GameManager.God.GodWeather.ActivateWeather(godEvent.God, _weatherTransitionDuration);
            // The god appears over 90% of the weather transition, e.g. 4.5 seconds for the default
            // 5.
            GameManager.God.BigGodsManager.ActivateGod(godEvent.God, _weatherTransitionDuration * 0.9f);

            // Aligns the timeline to the time already spent in Intro before it is stepped.
            _introTimelines[godEvent.EventId].ResetToTime(godEvent.TimeInState);
        }

        public void OnFixedUpdate(RuntimeGodEvent godEvent,
                                  RuntimeGodEventState state)
        {
            if (state != RuntimeGodEventState.Intro) return;

            _introTimelines[godEvent.EventId].Update(godEvent.TimeInState);
        }

        public void OnEnterStateRender(RuntimeGodEvent godEvent, RuntimeGodEventState state)
        {
            if (state != RuntimeGodEventState.Intro) return;

            _introTimelines[godEvent.EventId].ResetToTime(godEvent.TimeInState);
        }

        public void OnRender(RuntimeGodEvent godEvent,
                             RuntimeGodEventState state)
        {
            if (state != RuntimeGodEventState.Intro) return;

            _introTimelines[godEvent.EventId].Render(godEvent.TimeInState);
        }

        /// <summary>
        /// Runs on exit from any state, so a cancelled intro also stops the shake and sounds;
        /// RemoveFinishedGodEvents calls it once more.
        /// </summary>
        public void OnExitStateRender(RuntimeGodEvent godEvent, RuntimeGodEventState state)
        {
            new StopPlayerCameraSustainedShakeEvent(GetInstanceID()).Publish();

            foreach (var earthquakeSound in _earthquakeSounds)
                earthquakeSound?.Stop();
        }

        #endregion
    }
}
