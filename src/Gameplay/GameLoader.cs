/*
 * Starts or retries a run once this network object is up. Spawned aligns physics with the network
 * tick. The first FixedUpdateNetwork tick that finds the game not busy and a local player present
 * then activates GameBusy and records the run in LocalGameSettings.ActiveRunData. Disabling or
 * despawning the component deactivates GameBusy.
 */
using System;
using Bralezo.Scripts.Audio;
using Bralezo.Scripts.GameSettings;
using Bralezo.Scripts.Gameplay.Analytics;
using Fusion;
using UnityEngine;
using AnalyticsEvents = Bralezo.Scripts.Gameplay.Analytics.AnalyticsEvents;

namespace Bralezo.Scripts.Gameplay
{
    /// <summary>
    /// The large negative order makes Unity call this component's callbacks before those of
    /// components with a higher execution order.
    /// </summary>
    [DefaultExecutionOrder(-20_000_000)]
    public class GameLoader : NetworkBehaviour
    {
        public override void Spawned()
        {
            Debug.Log($"Modifying fixedDeltaTime from {Time.fixedDeltaTime} to {Runner.DeltaTime} to ensure best physics");
            // Unity physics then steps once per network tick; for example, a 60 Hz runner gives a
            // 1/60 s fixed step.
            Time.fixedDeltaTime = Runner.DeltaTime;
            Runner.SetIsSimulated(Object, true);
        }

        private void OnDisable()
        {
            GameManager.GameBusy.Deactivate();
        }

        public override void Despawned(NetworkRunner runner, bool hasState)
        {
            GameManager.GameBusy.Deactivate();
        }

        public override void FixedUpdateNetwork()
        {
            if (GameManager.IsGameBusy || GameManager.LocalPlayer == null)
                return;
            GameManager.GameBusy.Activate(GameManager.Instance);

            // Spawned turned simulation on everywhere so that peers without state authority also
            // reach this tick; after this, only the state authority keeps simulating the object.
            Runner.SetIsSimulated(Object, HasStateAuthority);

            ConfigureActiveRun();
        }

        private void ConfigureActiveRun()
        {
            bool isSceneReload = BralezoLifeCycleManager.SceneWasReloaded;
            ActiveRunData activeRunData = LocalGameSettings.ActiveRunData;

            activeRunData.IsBusy = true;

            // A fresh load starts run N+1 at try 1. A reload keeps RunStartTime and counts one
            // more try, so try 2 becomes try 3 with a new TryStartTime.
            if (!isSceneReload)
            {
                activeRunData.RunCount.Set(activeRunData.RunCount.Value + 1);
                activeRunData.TryCount = 1;
                activeRunData.RunStartTime = Time.unscaledTime;
                activeRunData.TryStartTime = activeRunData.RunStartTime;
            }
            else
            {
                activeRunData.TryCount++;
                activeRunData.TryStartTime = Time.unscaledTime;
            }

            AnalyticsEvents.RunStartedEvent.Publish();
        }
    }
}
