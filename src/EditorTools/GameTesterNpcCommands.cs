/*
 * Backs an editor testing panel that inspects and changes one selected NPC. Refresh subscribes to
 * the NPC registry's add and remove events and to each actor's spawn event. Each of these events
 * rebuilds the sorted dropdown list and then keeps or replaces the selection. Reads go straight to
 * the selected NPC, while each change is wrapped in TaskScheduler.ScheduleNetworkUpdate so it runs
 * later inside a network update. The NPC's detector and debugger components are cached in
 * OnNpcSelected whenever RefreshNpcs changes the selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fusion.Addons.FSM;
using Bralezo.Scripts.CharacterController.NPC;
using Bralezo.Scripts.CharacterController.Debugging;
using Bralezo.Scripts.Gameplay;
using Bralezo.Scripts.Gameplay.Characters;
using Bralezo.Scripts.Gameplay.Characters.Brain.Customer;
using Bralezo.Scripts.Gameplay.Characters.Brain.Suspicion;
using Bralezo.Scripts.Gameplay.Health;
using Bralezo.Scripts.Gameplay.Locations;
using Bralezo.Scripts.Utils;
using Bralezo.Scripts.Utils.Extensions;
using Sirenix.OdinInspector;
using UnityEngine;

namespace Bralezo.Scripts.EditorTools
{
    [Serializable]
    public class GameTesterNpcCommands
    {
        public NpcActor NPC;
        private SuspiciousObjectDetector _suspiciousObjectDetector; 
        private ActorDebugger _actorDebugger;

        [ValueDropdown("@_gameTester.NpcCommands.GetActiveNpcs()"), HideLabel]
        private readonly List<NpcActor> _npcs = new();

        private IEnumerable<ValueDropdownItem<NpcActor>> GetActiveNpcs()
        {
            foreach (NpcActor actor in _npcs)
            {
                yield return new ValueDropdownItem<NpcActor>(actor.name, actor);
            }
        }

        public bool IsNpcSelected => NPC.IsValidUnityObject();
    
        /// <summary>
        /// With no NPC selected the getter reports Dead. The setter sends a life state change
        /// request for the NPC's network object instead of assigning the state directly.
        /// </summary>
        private LifeState LifeState
        {
            get => NPC?.LifeStatus.LifeState ?? LifeState.Dead;
            set => NPC.LifeStatus.RequestLifeStateChange(NPC.Object, value);
        }
        
        /// <summary>
        /// Reads None when no NPC is selected. Writing replaces all flags and then clamps the
        /// current suspicion into the range 0 to 0.8, so a level of 0.95 drops to 0.8 while 0.3 is
        /// kept.
        /// </summary>
        private NpcBehaviourFlags BehaviourFlags
        {
            get => NPC?.BehaviourFlags.Value ?? NpcBehaviourFlags.None;
            set => TaskScheduler.ScheduleNetworkUpdate(() =>
            {
                NPC.ReplaceFlags(value);
                
                // Reset suspicion level, if no longer suspicious type
                NPC.Suspicion.SetSuspicionLevel(Mathf.Clamp((float)NPC.Suspicion.CurrentSuspicionLevel, 0, 0.8f));
            });
        }

        /// <summary>
        /// Falls back to Outside when no NPC is selected.
        /// </summary>
        private Location Location => NPC?.Location.Value ?? Location.Outside;

        /// <summary>
        /// Object currently seen by the cached detector, or null when either the detector or its
        /// object is missing; Active instead reads the NPC's suspicion target.
        /// </summary>
        private Transform SightDetected => _suspiciousObjectDetector?.SuspiciousObject?.Transform;

        private Transform Active => NPC?.Suspicion.SuspiciousObject?.Transform;

        public void SetSuspicionLevel(float suspicionLevel)
        {
            TaskScheduler.ScheduleNetworkUpdate(() =>
            {
                NPC.Suspicion.SetSuspicionLevel(suspicionLevel);
            });
        }

        /// <summary>
        /// Each command maps to one state type on the customer behaviour's hungry state; command
        /// values without a case do nothing.
        /// </summary>
        public void ToggleState(NpcTestCommand state, bool value)
        {
            TaskScheduler.ScheduleNetworkUpdate(() =>
            {
                switch (state)
                {
                    case NpcTestCommand.PlayArcadeGame:
                        ToggleHungryState<PlayArcadeGameState>(value);
                        break;
                    case NpcTestCommand.GoSmoke:
                        ToggleHungryState<GoSmokeState>(value);
                        break;
                    case NpcTestCommand.BathroomVisit:
                        ToggleHungryState<BathroomVisitState>(value);
                        break;
                    case NpcTestCommand.UseJukebox:
                        ToggleHungryState<UseJukeboxState>(value);
                        break;
                    case NpcTestCommand.Leave:
                        ToggleHungryState<PayAndLeaveState>(value);
                        break;
                }
            });
        }
        
        /// <summary>
        /// Looks up the CustomerNpcBehaviour among the NPC's children on every call and
        /// force-toggles state T on its hungry state.
        /// </summary>
        private void ToggleHungryState<T>(bool value) where T : IState
        {
            NPC.GetComponentInChildren<CustomerNpcBehaviour>().HungryState.ForceToggleState<T>(value);
        }
        
        public void Refresh()
        {
            GameManager.NpcActors.NpcAdded += _ => RefreshNpcs();
            GameManager.NpcActors.NpcRemoved += _ => RefreshNpcs();

            foreach (NpcActor actor in GameManager.NpcActors.Actors)
            {
                actor.OnSpawned.Subscribe(RefreshNpcs, true);
            }
        }

        /// <summary>
        /// Rebuilds the list from the registry, sorted by name with an invariant-culture
        /// comparison. If the current selection is not in the list, the first NPC becomes selected,
        /// or null if the list is empty, and its components are cached again.
        /// </summary>
        private void RefreshNpcs()
        {
            _npcs.Clear();
            _npcs.AddRange(GameManager.NpcActors.Actors);
            _npcs.Sort((l, r) => string.Compare(l.name, r.name, StringComparison.InvariantCulture));
            
            if (!_npcs.Contains(NPC) )
            {
                NPC = _npcs.FirstOrDefault();
                OnNpcSelected();
            }
        }

        private void OnNpcSelected()
        {
            if (NPC.IsValidUnityObject())
            {
                // Passing true includes inactive children in the search.
                _suspiciousObjectDetector = NPC.GetComponentInChildren<SuspiciousObjectDetector>(true);
                _actorDebugger = NPC.GetComponentInChildren<ActorDebugger>(true);
            }
            else
            {
                _suspiciousObjectDetector = null;
                _actorDebugger = null;
            }
        }
    }
}
