/*
 * Keeps a networked set of active gods and moves the weather to the profile configured for exactly
 * that set. Only the state authority changes the set, and it also starts a networked timer for the
 * transition. On every change, each peer picks the matching profile. It either swaps the profile
 * in at once or, while the timer runs, appends it at zero weight. Render then fades the earlier
 * entries down and the new one up, and drops the old entries once the fade ends. The list it edits
 * is the weather ecosystem's own.
 */
using DistantLands.Cozy;
using DistantLands.Cozy.Data;
using Fusion;
using Bralezo.Scripts.Utils;
using Bralezo.Scripts.Utils.Network;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Bralezo.Scripts.Weather
{
    public class GodWeatherManager : NetworkBehaviour
    {
        [SerializeField]
        List<GodWeatherProfile> _godWeatherProfiles = new();

        [SerializeField]
        CozyWeather _cozy;

        [Networked]
        [OnChangedRender(nameof(OnGodsChangedRender))]
        GodFlags Gods { get; set; }

        [Networked]
        NetworkTimer TransitionTimer { get; set; } = NetworkTimer.None;

        bool _transitionBusy;

        CozyWeatherModule _weatherModule;
        List<WeatherRelation> _weatherRelations;
        GodWeatherProfile _targetProfile;

        public override void Spawned()
        {
            _weatherModule = _cozy.GetModule<CozyWeatherModule>();
            _weatherRelations = _weatherModule.ecosystem.weightedWeatherProfiles;

            // Applies the current state on spawn, which covers peers that join after the gods were
            // set.
            OnGodsChangedRender();
        }

        public void ActivateWeather(Gods god, float transitionTime)
        {
            // Sets the god's bits. For example, if the current set is 001 and the god is 100, the
            // result is 101.
            var gods = (GodFlags)((byte)Gods | (byte)god);
            TransitionWeather(gods, transitionTime);
        }

        public void DeactivateWeather(Gods god, float transitionTime)
        {
            // Clears only the god's bits and keeps the others.
            var gods = (GodFlags)((byte)Gods & (byte)~(byte)god);
            TransitionWeather(gods, transitionTime);
        }

        public void TransitionWeather(GodFlags gods, float transitionTime)
        {
            if (!HasStateAuthority)
                return;

            Gods = gods;
            TransitionTimer = NetworkTimer.CreateFromSeconds(Runner, transitionTime);
        }

        // Processes the Gods state on all peers (since Gods has OnChangedRender set).
        // Swaps the cozy weather.
        void OnGodsChangedRender()
        {
            var targetProfile = _godWeatherProfiles.FirstOrDefault(gwp => gwp.Gods == Gods);
            if (targetProfile == null)
            {
                Debug.LogError($"No weather profile for god combination: {Gods}");
                return;
            }

            // Already the target, so nothing is added again on a repeated change notification.
            if (targetProfile == _targetProfile)
                return;

            _targetProfile = targetProfile;

            // A running timer means a fade. An expired or absent timer switches the weather at
            // once, for example on a spawn after the fade has finished.
            _transitionBusy = !TransitionTimer.ExpiredOrNotRunning(Runner);

            if (_transitionBusy)
            {
                // Add new weather profile as last entry.
                _weatherRelations.Add(new WeatherRelation
                {
                    profile = _targetProfile.WeatherProfile,
                    weight = 0f
                });
            }
            else
            {
                _weatherRelations.Clear();
                _weatherRelations.Add(new WeatherRelation
                {
                    profile = _targetProfile.WeatherProfile,
                    weight = 1f
                });
            }
        }

        // Updates the weather transition between two weather profiles on all peers.
        public override void Render()
        {
            if (!_transitionBusy)
                return;

            // A timer that isn't running counts as complete, which ends the fade in one frame.
            var normalizedTime = TransitionTimer.IsRunning ? TransitionTimer.Normalized(Runner) : 1f;
            var inverseNormalizedTime = 1 - normalizedTime;

            // All older entries share the fading weight. At 0.25, each old profile gets 0.75 and
            // the new one gets 0.25.
            for (int i = 0; i < _weatherRelations.Count - 1; i++)
            {
                _weatherRelations[i].weight = inverseNormalizedTime;
            }

            _weatherRelations[^1].weight = normalizedTime;

            if (normalizedTime >= 1f)
            {
                _transitionBusy = false;

                // Leaves only the last, fully weighted entry.
                while (_weatherRelations.Count > 1)
                {
                    _weatherRelations.RemoveAt(0);
                }
            }
        }

        [Serializable]
        class GodWeatherProfile
        {
            public GodFlags Gods;
            public WeatherProfile WeatherProfile;
        }
    }
}
