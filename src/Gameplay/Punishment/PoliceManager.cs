/*
 * Runs a networked police response to customers who escape from the restaurant. NotifyNpcEscaped
 * is the entry point. While no police are around, the first escapee of a party starts a sacrifice
 * countdown that kills a random living player, and calls SendPolice. SendPolice raises
 * EscalationLevel and starts the Incoming timer. FixedUpdateNetwork then moves the state from
 * Incoming to Searching, spawning EscalationLevel officers, through Searching or Hunting according
 * to the officers' flags, and on to Leaving and None as the timers run out. Escapes during a visit
 * fill CustomersBeforeNextLevel; each time it fills, the level rises and officers on site get one
 * more colleague.
 */
using System.Collections;
using System.Linq;
using Fusion;
using Fusion.Addons.FSM;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.CharacterController.NPC;
using Bralezo.Scripts.Gameplay.Characters;
using Bralezo.Scripts.Gameplay.Characters.Roles.Party;
using Bralezo.Scripts.Gameplay.Characters.Traits;
using Bralezo.Scripts.Gameplay.GameEvents;
using Bralezo.Scripts.Gameplay.Health;
using Bralezo.Scripts.Gameplay.RestaurantDomain;
using Bralezo.Scripts.Gameplay.UI;
using Bralezo.Scripts.Utils;
using Bralezo.Scripts.Utils.Extensions;
using Bralezo.Scripts.Utils.Network;
using Opsive.UltimateCharacterController.Character;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Punishment
{
    public partial class PoliceManager : NetworkBehaviour
    {
        /// <summary>
        /// States run in the order None, Incoming, Searching or Hunting, Leaving, then None again.
        /// Closing the restaurant, or losing every officer through NPC removal, drops straight to
        /// None.
        /// </summary>
        public enum PoliceState : byte
        {
            None,
            Incoming,
            Searching,
            Hunting,
            Leaving
        }

        [SerializeField] private int _policeTriggersBeforeEscalationIncrease = 3;
        /// <summary>
        /// Escapes needed at level 1. Each later level needs _additionalEscapeesPerLevelIncrease
        /// more, as computed in GetNumberOfEscapeesBeforeLevelIncrease.
        /// </summary>
        [SerializeField] private int _escapeesFirstLevelIncrease = 3;
        [SerializeField] private int _additionalEscapeesPerLevelIncrease = 1;
        
        [SerializeField] private CustomerSpawner _customerSpawner;
        [SerializeField] private CustomerPartyType _policePartyType;
        [SerializeField] private NpcProfile _policeProfile;
        [SerializeField] private bool _sendPlayerName;
        /// <summary>
        /// Seconds between the sacrifice RPC and the kill of the chosen player.
        /// </summary>
        [SerializeField] private float _killPlayerCountdown = 5;

        /// <summary>
        /// Set only on the state authority; it stays null on other peers.
        /// </summary>
        private PlayerActor _killTarget;
        private int _policeTriggerCount;
        private UIMessagesPrinter _uiMessages;
        /// <summary>
        /// Officers of the current visit. It is replaced wholesale by SpawnPolice, and grows one
        /// officer at a time through AddPoliceToActiveParty.
        /// </summary>
        private NpcActorParty _activePoliceParty = new();
        /// <summary>
        /// Party whose escape called the police. Later escapes from this same party are never
        /// counted by NotifyNpcEscaped.
        /// </summary>
        private NpcActorParty _triggeringParty;
        /// <summary>
        /// Every peer sets this timer in the RPC, but only the state authority acts on its expiry
        /// with a kill.
        /// </summary>
        private TickTimer _killTimer = TickTimer.None;

        [Networked] public PoliceState CurrentPoliceState { get; private set; }
        /// <summary>
        /// Arrival, investigation or departure time of the current state; None while no police
        /// are around.
        /// </summary>
        [Networked] public NetworkTimer PoliceTimer { get; private set; }
        /// <summary>
        /// Escapes counted towards the next escalation level (CurrentValue) out of the escapes it
        /// needs (MaxValue).
        /// </summary>
        [Networked] public ref NetworkValueTracker CustomersBeforeNextLevel => ref MakeRef<NetworkValueTracker>();
        /// <summary>
        /// Refreshed after every change to the roster; it also feeds the MaxPoliceLevel analytics.
        /// </summary>
        [Networked] public int ActivePoliceCount { get; private set; }
        /// <summary>
        /// Police level of the current wave, also the number of officers SpawnPolice sends.
        /// </summary>
        [Networked] public int EscalationLevel { get; private set; }
        
        /// <summary>
        /// Subscribes on every peer. OnLifeStateChanged filters for state authority itself, and
        /// Despawned removes the same three handlers.
        /// </summary>
        public override void Spawned()
        {
            _uiMessages = FindAnyObjectByType<UIMessagesPrinter>();
            GameManager.NpcActors.NpcRemoved += OnNpcRemoved;
            GameManager.Restaurant.OnOpenedChangedEvent += OnRestaurantOpenChanged;
            GameEvent.AddListener<LifeStateChangedEvent>(OnLifeStateChanged);
        }

        public override void Despawned(NetworkRunner runner, bool hasState)
        {
            GameEvent.RemoveListener<LifeStateChangedEvent>(OnLifeStateChanged);
            GameManager.NpcActors.NpcRemoved -= OnNpcRemoved;
            GameManager.Restaurant.OnOpenedChangedEvent -= OnRestaurantOpenChanged;
        }

        /// <summary>
        /// A dead officer is marked as left. If none remain, SendPolice starts a new, higher-level
        /// wave.
        /// </summary>
        private void OnLifeStateChanged(LifeStateChangedEvent changed)
        {
            if (!HasStateAuthority || !changed.HasDied) return;

            if (changed.Actor is NpcActor npcActor && _activePoliceParty.HasActiveMember(npcActor))
            {
                _activePoliceParty.SetMemberLeft(npcActor, true);

                if (!_activePoliceParty.HasActiveMembers)
                {
                    // SendPolice increments EscalationLevel again, so the next wave arrives with
                    // one more officer than this one had.
                    SendPolice();
                }
                
                ActivePoliceCount = _activePoliceParty.ActiveMembers.Count;
            }
        }

        /// <summary>
        /// Only closing matters here. Every counter and the state go back to their starting values,
        /// so the next opening starts from level 0.
        /// </summary>
        private void OnRestaurantOpenChanged()
        {
            if (!GameManager.Restaurant.IsOpen)
            {
                CurrentPoliceState = PoliceState.None;
                PoliceTimer = NetworkTimer.None;
                CustomersBeforeNextLevel.CurrentValue = 0;
                CustomersBeforeNextLevel.MaxValue = 0;
                ActivePoliceCount = 0;
                EscalationLevel = 0;
                _policeTriggerCount = 0;
            }
        }

        /// <summary>
        /// An officer removed from play leaves the party. Once the last one is gone, the state
        /// returns to None without the Leaving cooldown.
        /// </summary>
        private void OnNpcRemoved(NpcActor npc)
        {
            if (_activePoliceParty.HasActiveMember(npc))
            {
                _activePoliceParty.SetMemberLeft(npc, false);
                
                if (_activePoliceParty.ActiveMembers.Count == 0)
                {
                    _activePoliceParty = new NpcActorParty();
                    StartPoliceState(PoliceState.None);
                }
            }
        }

        /// <summary>
        /// isFirstEntry is true only when entering Searching or Hunting from any other state.
        /// Moving between Searching and Hunting therefore keeps the investigation timer that is
        /// already running rather than restarting it.
        /// </summary>
        private void StartPoliceState(PoliceState policeState)
        {
            var isFirstEntry = policeState is PoliceState.Hunting or PoliceState.Searching
                             && CurrentPoliceState is not (PoliceState.Hunting or PoliceState.Searching);
            
            CurrentPoliceState = policeState;
            
            switch (policeState)
            {
                case PoliceState.Incoming:
                    PoliceTimer = NetworkTimer.CreateFromSeconds(Runner, GameManager.Settings.SharedGameValues.PoliceArrivalTime);
                    CustomersBeforeNextLevel.CurrentValue = 0;
                    // The Incoming state sets the escape target for the coming visit from the
                    // level SendPolice has just raised. For example, level 1 needs 3 escapes with
                    // the default values.
                    CustomersBeforeNextLevel.MaxValue = GetNumberOfEscapeesBeforeLevelIncrease(EscalationLevel);
                    break;
                case PoliceState.Leaving:
                    // Leaving resets the level and the escape count but not MaxValue. Because of
                    // this, escapes during the cooldown are dropped by NotifyNpcEscaped.
                    EscalationLevel = 0;
                    CustomersBeforeNextLevel.CurrentValue = 0;
                    PoliceTimer = NetworkTimer.CreateFromSeconds(Runner, GameManager.Settings.SharedGameValues.PoliceCooldownTime);
                    break;
                case PoliceState.Hunting:
                    if (isFirstEntry)
                    {
                        PoliceTimer = NetworkTimer.CreateFromSeconds(Runner, GameManager.Settings.SharedGameValues.PoliceInvestigationTime);
                    }
                    break;
                case PoliceState.Searching:
                    if (isFirstEntry)
                    {
                        PoliceTimer = NetworkTimer.CreateFromSeconds(Runner, GameManager.Settings.SharedGameValues.PoliceInvestigationTime);
                    }
                    break;
                default:
                    // None and any other value clear the timer.
                    PoliceTimer = NetworkTimer.None;
                    break;
            }
        }
        
        /// <summary>
        /// Escapes during the cooldown, and escapes from the party that triggered the police, are
        /// ignored. While police are present, every other escape counts towards the next level.
        /// While none are present, only the first escapee of a party triggers a new response.
        /// </summary>
        public void NotifyNpcEscaped(NpcActor npc, bool firstOfParty)
        {
            if (CurrentPoliceState == PoliceState.Leaving) return;
            if (npc.Party == _triggeringParty) return;
            
            if (CurrentPoliceState != PoliceState.None)
            {
                CustomersBeforeNextLevel.CurrentValue++;

                if (CustomersBeforeNextLevel.IsMaxReached)
                {
                    // Worked example with defaults of 3 and 1: at level 1, the third counted
                    // escape raises the level to 2, and the next level then needs 4 escapes.
                    EscalationLevel++;
                    CustomersBeforeNextLevel.CurrentValue = 0;
                    CustomersBeforeNextLevel.MaxValue = GetNumberOfEscapeesBeforeLevelIncrease(EscalationLevel);
                    
                    if (CurrentPoliceState is PoliceState.Hunting or PoliceState.Searching)
                    {
                        AddPoliceToActiveParty();
                    }
                }
            }
            else if (firstOfParty)
            {
                _triggeringParty = npc.Party;
                RPC_NotifySacrificeEscaped();
                // Zeroing before SendPolice makes the first wave level 1, so one officer is
                // spawned.
                EscalationLevel = 0;
                SendPolice();
            }
        }

        /// <summary>
        /// Returns _escapeesFirstLevelIncrease plus _additionalEscapeesPerLevelIncrease for each
        /// level above 1. Levels 0 and 1 give the same value; with defaults, level 3 gives 3 + 2 ×
        /// 1 = 5.
        /// </summary>
        public int GetNumberOfEscapeesBeforeLevelIncrease(int level)
        {
            var escalationCount = Mathf.Max(level - 1, 0);
            return _escapeesFirstLevelIncrease + (escalationCount * _additionalEscapeesPerLevelIncrease);
        }

        /// <summary>
        /// Raises the level, records an intervention for the active ritual if there is one, and
        /// starts the arrival timer. Spawning waits until FixedUpdateNetwork sees that timer
        /// expire.
        /// </summary>
        private void SendPolice()
        {
            _policeTriggerCount++;
            
            EscalationLevel++;

            if (GameManager.Ritual.ActiveRuntimeRitual.Value != null)
            {
                GameManager.Ritual.ActiveRuntimeRitual.Value.AnalyticsData.PoliceInterventionCount++;
            }
            
            StartPoliceState(PoliceState.Incoming);
        }
        
        public override void FixedUpdateNetwork()
        {
            // Resimulated ticks are skipped, so the kill, the spawning and the state changes
            // happen once per real tick.
            if (!Runner.IsForward) return;

            // The punishment of RPC_NotifySacrificeEscaped: the chosen player dies when the
            // countdown runs out.
            if (_killTimer.Expired(Runner))
            {
                _killTimer = TickTimer.None;

                // The target may have left or died during the countdown. In that case no kill is
                // requested and the target is simply forgotten.
                if (HasStateAuthority && _killTarget.IsValidNetworkObject() && _killTarget.LifeStatus.LifeState == LifeState.Alive)
                {
                    _killTarget.LifeStatus.RequestLifeStateChange(Object, LifeState.Dead);
                }

                _killTarget = null;
            }

            switch (CurrentPoliceState)
            {
                case PoliceState.Incoming:
                    if (PoliceTimer.Expired(Runner))
                    {
                        // The spawned party replaces the previous one, which by now has no active
                        // members.
                        _activePoliceParty = SpawnPolice();
                        ActivePoliceCount = _activePoliceParty.ActiveMembers.Count;
                        StartPoliceState(PoliceState.Searching);
                    }
                    break;
                case PoliceState.Leaving:
                    if (PoliceTimer.Expired(Runner))
                    {
                        StartPoliceState(PoliceState.None);
                    }
                    break;
                case PoliceState.Searching:
                case PoliceState.Hunting:
                    if (PoliceTimer.Expired(Runner))
                    {
                        // When the investigation time runs out, living officers are sent away with
                        // their suspicion cleared. Dead or invalid officers are only marked as
                        // left.
                        foreach (var police in _activePoliceParty.ActiveMembers)
                        {
                            if (police.IsValidNetworkObject() && police.LifeStatus.LifeState == LifeState.Alive)
                            {
                                police.ReplaceFlags(NpcBehaviourFlags.ForcedLeaving);
                                police.Suspicion.SetSuspicionLevel(0);
                            }
                            else
                            {
                                _activePoliceParty.SetMemberLeft(police, true);
                            }

                            ActivePoliceCount = _activePoliceParty.ActiveMembers.Count;
                        }
                        
                        StartPoliceState(PoliceState.Leaving);
                    }
                    else
                    {
                        // While time remains, the state is re-derived from the officers' flags on
                        // every tick.
                        CheckSearchingOrHuntingState();
                    }
                    break;
            }
        }

        /// <summary>
        /// If any living officer is hunting, every living officer is set to hunt. If no living
        /// officer is free of ForcedLeaving, including when none are alive, the state goes to
        /// Leaving, and this overrides Hunting. StartPoliceState runs only when the result differs,
        /// so the timer is not touched on ticks where nothing changes.
        /// </summary>
        private void CheckSearchingOrHuntingState()
        {
            PoliceState nextState = PoliceState.Searching;
            int nonLeavingCount = 0;

            foreach (var police in _activePoliceParty.ActiveMembers)
            {
                if (police.IsValidNetworkObject() && police.LifeStatus.LifeState == LifeState.Alive)
                {
                    if (police.HasFlag(NpcBehaviourFlags.Hunting))
                        nextState = PoliceState.Hunting;

                    if (!police.HasFlag(NpcBehaviourFlags.ForcedLeaving))
                        nonLeavingCount++;
                }
            }
            
            if (nextState == PoliceState.Hunting)
            {
                foreach (var police in _activePoliceParty.ActiveMembers)
                {
                    if (police.IsValidNetworkObject() && police.LifeStatus.LifeState == LifeState.Alive)
                    {
                        police.SetFlag(NpcBehaviourFlags.Hunting, true);
                    }
                }
            }
            
            if (nonLeavingCount == 0)
            {
                nextState = PoliceState.Leaving;
            }

            if (nextState != CurrentPoliceState)
            {
                StartPoliceState(nextState);
            }
        }

        /// <summary>
        /// Spawns a one-officer party and moves its first member into the active party, so
        /// reinforcements share the current visit. If the police are already hunting, the new
        /// officer starts hunting too.
        /// </summary>
        private void AddPoliceToActiveParty()
        {
            var newPolice = _customerSpawner
                .SpawnParty("Police", _policePartyType, 1, npc =>
                {
                    npc.SetFlag(NpcBehaviourFlags.Worried | NpcBehaviourFlags.Searching, true);

                    if (CurrentPoliceState == PoliceState.Hunting)
                    {
                        npc.SetFlag(NpcBehaviourFlags.Hunting, true);
                    }
                }).ActiveMembers.FirstOrDefault();

            if (newPolice != null)
            {
                _activePoliceParty.AddMember(newPolice, true);
            }
            
            ActivePoliceCount = _activePoliceParty.ActiveMembers.Count;

            UpdateAnalytics();
        }

        /// <summary>
        /// Keeps the highest officer count seen during the active ritual.
        /// </summary>
        private void UpdateAnalytics()
        {
            if (GameManager.Ritual.ActiveRuntimeRitual.Value == null) return;

            if (ActivePoliceCount > GameManager.Ritual.ActiveRuntimeRitual.Value.AnalyticsData.MaxPoliceLevel)
            {
                GameManager.Ritual.ActiveRuntimeRitual.Value.AnalyticsData.MaxPoliceLevel = ActivePoliceCount;
            }
        }
        
        /// <summary>
        /// The number of officers equals EscalationLevel. They start worried and searching, and
        /// CheckSearchingOrHuntingState then promotes them to hunting.
        /// </summary>
        private NpcActorParty SpawnPolice()
        {
            return _customerSpawner
                .SpawnParty("Police", _policePartyType, EscalationLevel, npc =>
                {
                    npc.SetFlag(NpcBehaviourFlags.Worried | NpcBehaviourFlags.Searching, true);
                });
        }

        /// <summary>
        /// The first escape of a party while no police are around. The state authority picks a
        /// living player to punish; every peer shows the countdown, naming the player if
        /// _sendPlayerName is set and the player is known there, and the state authority kills
        /// the player when _killTimer expires.
        /// </summary>
        [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
        private void RPC_NotifySacrificeEscaped()
        {
            // Each peer builds the timer from its own Runner, and the countdown display follows
            // that timer.
            _killTimer = TickTimer.CreateFromSeconds(Runner, _killPlayerCountdown);

            if (HasStateAuthority)
            {
                _killTarget = GameManager.Players.Players
                    .Where(player => player.IsValidNetworkObject() && player.LifeStatus.LifeState == LifeState.Alive)
                    .ToList()
                    .GetRandomItem();
            }

            // Passing null makes KillCountdown show the anonymous message. The same happens on
            // peers where _killTarget was never set.
            StartCoroutine(KillCountdown(_sendPlayerName ? _killTarget : null, _killTimer));
        }

        /// <summary>
        /// Posts a message whenever the whole number of seconds left changes, starting from
        /// int.MaxValue so the first frame always prints. For example, 3.7 seconds left shows 3.
        /// When the count reaches 0 the loop stops without printing 0. The final message appears
        /// once the loop ends and does not check whether the kill actually happened.
        /// </summary>
        private IEnumerator KillCountdown(PlayerActor player, TickTimer timer)
        {
            var lastSeconds = int.MaxValue;
            
            while (!timer.Expired(Runner))
            {
                var remainingTime = timer.RemainingTime(Runner);
                
                if (remainingTime.HasValue)
                {
                    var seconds = Mathf.FloorToInt(remainingTime.Value);
                    
                    if (seconds != lastSeconds)
                    {
                        if (seconds == 0)
                        {
                            break;
                        }

                        lastSeconds = seconds;

                        var message = player.IsValidNetworkObject() 
                            ? $"You let a victim escape!\n{player.PlayerName} will be punished in {seconds}!"
                            : $"You let a victim escape!\nSomeone will be punished in {seconds}!";

                        _uiMessages.ShowSmallText(message, 2);
                    }
                }

                yield return null;
            }
            
            _uiMessages.ShowSmallText("Punishment delivered!", 5);
        }
    }
}
