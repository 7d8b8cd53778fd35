/*
 * Runs the ghost god event. Entering Running arms a networked spawn timer. When it expires, the
 * state authority spawns one ghost at the spawn point and stores it in the networked ActiveGhost.
 * While Running, the event is marked Succeeded as soon as that ghost stops haunting. Leaving
 * Running tells the ghost to stop haunting. Leaving a later state despawns it. On render, the
 * ghost's god colour and visuals are set once per run, and it plays its disappear effect when the
 * event enters Succeeded or Failed.
 */
using Fusion;
using Bralezo.Scripts.Environment;
using Bralezo.Scripts.Utils;
using Bralezo.Scripts.Utils.Extensions;
using Bralezo.Scripts.Utils.Network;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Rituals.GodEvents.Ghost
{
    public class GhostGodEventHandler : BaseGodEventHandler
    {
        [SerializeField]
        private GenericGodEventConfiguration _ghostEvent;

        [SerializeField]
        private NetworkPrefabRef _ghostPrefab;

        [SerializeField]
        private Transform _ghostSpawnPoint;

        [Min(0)]
        [SerializeField]
        private float _spawnDelay = 5f;

        /// <summary>
        /// Networked, so every peer sees the same armed or None spawn timer.
        /// </summary>
        [Networked]
        private NetworkTimer SpawnTimer { get; set; } = NetworkTimer.None;

        [Networked]
        private NetworkTimer DespawnTimer { get; set; } = NetworkTimer.None;

        [Networked]
        private GhostBrain ActiveGhost { get; set; }
        

        /// <summary>
        /// Local flag that blocks a second ghost event from initializing until OnRemove clears it.
        /// </summary>
        private bool _isGhostActive;
        private bool _ghostRenderInitialized;

        protected override bool CanInitializeGodEvent(Utils.Gods god, GodEventConfiguration eventConfiguration)
        {
            // Refuses initialization while a ghost event is already active, even for the matching
            // configuration.
            return !_isGhostActive && eventConfiguration == _ghostEvent;
        }

        protected override bool InitializeGodEvent(RuntimeGodEvent godEvent)
        {
            _isGhostActive = true;
            return true;
        }
        
        public override void OnRemove(RuntimeGodEvent godEvent)
        {
            if (godEvent.EventConfiguration == _ghostEvent)
            {
                _isGhostActive = false;
            }
        }

        protected override bool LoadGodEvent(RuntimeGodEvent godEvent)
        {
            return godEvent.EventConfiguration == _ghostEvent;
        }

        public override void OnEnterState(RuntimeGodEvent godEvent, RuntimeGodEventState state)
        {
            if (state == RuntimeGodEventState.Running)
            {
                // ActiveGhost is cleared here, so a ghost left from an earlier run cannot mark
                // this run succeeded.
                SpawnTimer = NetworkTimer.CreateFromSeconds(Runner, _spawnDelay);
                ActiveGhost = null;
            }
        }

        public override void OnFixedUpdate(RuntimeGodEvent godEvent, RuntimeGodEventState state)
        {
            if (state == RuntimeGodEventState.Running)
            {
                // IsHaunting turns false after StopHaunting, for example when the ghost leaves at
                // most one player alive.
                if (ActiveGhost.IsValidUnityObject() && ActiveGhost.IsHaunting == false)
                {
                    godEvent.StartState(RuntimeGodEventState.Succeeded);
                    return;
                }

                if (SpawnTimer.Expired(Runner) == false)
                    return;

                // Deactivate the timer again
                SpawnTimer = NetworkTimer.None;

                NetworkObject ghostObject = Runner.Spawn(
                    prefabRef: _ghostPrefab,
                    position: _ghostSpawnPoint.position,
                    rotation: _ghostSpawnPoint.rotation
                );

                // The GhostBrain is looked up in the spawned object's children and kept as the
                // networked reference.
                ActiveGhost = ghostObject.GetComponentInChildren<GhostBrain>();
            }
        }

        public override void OnExitState(RuntimeGodEvent godEvent, RuntimeGodEventState state)
        {
            if (state == RuntimeGodEventState.Running)
            {
                SpawnTimer = NetworkTimer.None;

                // If no ghost was spawned yet, leaving Running only cancels the timer.
                if (ActiveGhost.IsValidUnityObject() == false)
                    return;

                // The ghost stays in the world here; it is despawned when a later state exits.
                ActiveGhost.StopHaunting();
            }
            else if (state > RuntimeGodEventState.Running && ActiveGhost.IsValidUnityObject())
            {
                // Delete all remaining ghosts
                Runner.Despawn(ActiveGhost.Object);
                // Clearing the reference keeps later render and update calls away from the
                // despawned ghost.
                ActiveGhost = null;
            }
        }

        public override void OnEnterStateRender(RuntimeGodEvent godEvent, RuntimeGodEventState state)
        {
            if (state == RuntimeGodEventState.Running)
            {
                // Resetting this lets OnRender apply colour and god visuals again for the new run.
                _ghostRenderInitialized = false;
            }

            if (ActiveGhost.IsValidUnityObject())
            {
                if (state == RuntimeGodEventState.Succeeded || 
                    state == RuntimeGodEventState.Failed)
                {
                    ActiveGhost.Actor
                        .GetComponentInChildren<GhostVisualController>()
                        .PlayDisappear();
                }
            }
        }

        public override void OnRender(RuntimeGodEvent godEvent, RuntimeGodEventState state)
        {
            // Colour and god visuals are applied once, on the first render after a ghost is known.
            if (!ActiveGhost.IsValidUnityObject() || _ghostRenderInitialized)
                return;
            
            _ghostRenderInitialized = true;
            
            ActiveGhost.Actor
                .GetComponentInChildren<GodColorSetterRenderer>()
                .UpdateColor(godEvent.God);
            
            ActiveGhost.Actor
                .GetComponentInChildren<GhostVisualController>()
                .SetGod(godEvent.God);
        }
    }
}
