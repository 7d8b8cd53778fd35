/*
 * Tracks which god is active by writing it to a Fusion networked property and copying it into the
 * local CurrentGod reference that other code reads. Only the state authority writes through
 * SetGod. Each peer copies the networked value when it changes and again when the game-ready event
 * fires. Per-god progress objects are created lazily and kept only on this peer.
 */
using System.Collections.Generic;
using Fusion;
using Bralezo.Scripts.Gameplay.Rituals.Analytics;
using Bralezo.Scripts.Gameplay.Rituals.GodEvents;
using Bralezo.Scripts.Utils;
using Bralezo.Scripts.Utils.ValueReferences;
using Bralezo.Scripts.Weather;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Rituals
{
    /// <summary>
    /// A large negative order makes Unity run this script's callbacks before scripts at the default
    /// order.
    /// </summary>
    [DefaultExecutionOrder(-20000000)]
    public class NetworkedGod : NetworkBehaviour
    {
        [SerializeField] private GodEventManager _godEvents;
        public GodEventManager GodEvents => _godEvents;

        [SerializeField] private GodWeatherManager _godWeather;
        public GodWeatherManager GodWeather => _godWeather;

        [SerializeField] private BigGodsManager _bigGodsManager;
        public BigGodsManager BigGodsManager => _bigGodsManager;

        public ValueReference<Gods> CurrentGod = new ValueReference<Gods>(Gods.None);

        [Networked, OnChangedRender(nameof(OnCurrentGodChanged))]
        private Gods NetworkedCurrentGod { get; set; }

        private readonly Dictionary<Gods, GodProgress> _progressByGod = new();

        public override void Spawned()
        {
            //Set on all clients, will be accepted when the time is appropriate
            GameManager.OnGameReadyToStart.Subscribe(OnCurrentGodChanged, true);
        }

        public void SetGod(Gods god)
        {
            // Calls from peers without state authority are dropped, and those peers get the value
            // through the change callback.
            if (!HasStateAuthority)
                return;

            NetworkedCurrentGod = god;  //Networked value
            // The authority copies the value at once rather than waiting for the render-time
            // change callback.
            CurrentGod.Set(NetworkedCurrentGod);    //CurrentGod value we append things to
        }

        private void OnCurrentGodChanged()
        {
            CurrentGod.Set(NetworkedCurrentGod);
        }

        //Each god tracks their rewarded stuff seperately
        public GodProgress GetGodProgress(Gods god)
        {
            // The first request for a god creates its GodProgress, and later requests return that
            // same object.
            if (!_progressByGod.TryGetValue(god, out var progress))
            {
                progress = new GodProgress(god);
                _progressByGod[god] = progress;
            }

            return progress;
        }
    }
}
