/*
 * Picks the rituals offered to each god, runs a chosen ritual's start-up over several network
 * ticks and records completed rituals, all inside one Fusion NetworkBehaviour. The state authority
 * fills a networked dictionary with a ritual, reward and wrath for each god. Change callbacks
 * rebuild local RuntimeRitual views from that dictionary and from the networked active-ritual
 * state, and they also run directly after the authority writes. ActivateRitualForGod hands a god
 * to FixedUpdateNetwork, which moves through Select, Prepare and Activate phases and then calls
 * StartRitual. CompleteRitual appends to CompletedRituals, which drives per-god progress counts
 * and the ritual number used for the next selection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Fusion;
using Bralezo.Scripts.Gameplay.Analytics;
using Bralezo.Scripts.Gameplay.Inventory;
using Bralezo.Scripts.Systems;
using Bralezo.Scripts.Utils;
using Bralezo.Scripts.Utils.Extensions;
using Bralezo.Scripts.Utils.ValueReferences;
using UnityEngine;
using AnalyticsEvents = Bralezo.Scripts.Gameplay.Analytics.AnalyticsEvents;

namespace Bralezo.Scripts.Gameplay.Rituals
{
    [DefaultExecutionOrder(-20000000)]
    public partial class NetworkedRitual : NetworkBehaviour
    {
        /// <summary>
        /// Gives the entry for each ritual number, which decides whether the ritual, reward and
        /// wrath come from a random pool or from a fixed list.
        /// </summary>
        [SerializeField] private RitualProgressionConfiguration _ritualProgression;
        /// <summary>
        /// Spawned writes this into every god's progress as TotalRitualsToComplete, Gods.None
        /// included.
        /// </summary>
        [SerializeField] private int _totalRitualsPerGod = 10;

        /// <summary>
        /// Local view rebuilt by OnRitualStatuePairsChanged, with one entry per key of
        /// NetworkedRitualGodPairs; Gods.None maps to an empty RuntimeRitual.
        /// </summary>
        public ValueReference<Dictionary<Gods, RuntimeRitual>> RitualGodPairs { get; } = new(new());

        /// <summary>
        /// Local view of ActiveRitual and its two item lists, rebuilt by OnRitualChanged, which
        /// keeps AnalyticsData across rebuilds.
        /// </summary>
        public ValueReference<RuntimeRitual> ActiveRuntimeRitual { get; } = new();

        /// <summary>
        /// Seconds ShowWrathPopupWithDelay waits on every peer before it shows the popup.
        /// </summary>
        [SerializeField] private float _wrathPopupDelay = 6;

        /// <summary>
        /// 0 until an active view with a ritual number exists; ActivateRitualForGod uses this plus
        /// 1 as the next number.
        /// </summary>
        public int CurrentRitualNumber => ActiveRuntimeRitual.Value?.RitualNumber ?? 0;
        /// <summary>
        /// Also used as the argument to GenerateRitualSelection, so after 3 completions the offers
        /// are built from progression entry 3.
        /// </summary>
        public int CompletedRitualsCount => CompletedRituals.Count;

        /// <summary>
        /// Shared with the RitualRegistry; StartRitual and Simulate register each required item's
        /// use here with the ritual number.
        /// </summary>
        private readonly IngredientRegistry _ingredients = new IngredientRegistry();
        /// <summary>
        /// Built only on the state authority in Spawned.
        /// </summary>
        private RitualRegistry _rituals;
        /// <summary>
        /// Registry data of the last completed ritual, passed to every ritual draw in
        /// GenerateRitualSelection.
        /// </summary>
        private RitualData _previousRitual;

        /// <summary>
        /// Holds the caller's list from SetRitualItems, not a copy, so the Clear in
        /// PrepareForActivation empties that same list; OnRitualStatuePairsChanged groups it into
        /// every pair's CurrentIngredients.
        /// </summary>
        private List<ItemData> _ritualItems = new();

        /// <summary>
        /// Applied with SetGod in both the Select and Prepare phases.
        /// </summary>
        private Gods _godToSelect;
        /// <summary>
        /// Drives FixedUpdateNetwork; ActivateRitualForGod only accepts a request while this is
        /// None.
        /// </summary>
        private RitualActivationPhase _activationPhase;
        /// <summary>
        /// One-second wait between the Prepare and Activate phases.
        /// </summary>
        private TickTimer _activationDelay = TickTimer.None;
        /// <summary>
        /// Invoked after StartRitual in the Activate phase; each accepted ActivateRitualForGod call
        /// replaces it.
        /// </summary>
        private Action _activationCompleteCallback;

        /// <summary>
        /// Stamped on the ritual chosen in the Select phase.
        /// </summary>
        private int _nextRitualNumber;
        /// <summary>
        /// Set in the Select phase, or by DebugStartRitual when it is given a ritual, and used in
        /// Prepare and Activate.
        /// </summary>
        private RuntimeRitual _selectedRitual;

        public override void Spawned()
        {
            InitializeGodProgress();
            // Syncs RitualsCompleted from the replicated list before the authority's CreateGodData
            // sorts gods by those counts.
            OnRitualsCompletedChanged();

            if (HasStateAuthority)
            {
                // The registry must exist before RefreshRitualStatuePairs, because
                // GenerateRitualSelection calls _rituals.Refresh.
                InitializeRitualProbability();
                RefreshRitualStatuePairs();
            }
            else
            {
                // Other peers only rebuild RitualGodPairs from the dictionary they already
                // received.
                OnRitualStatuePairsChanged();
            }

            // Builds ActiveRuntimeRitual from whatever ActiveRitual holds, even before any ritual
            // has started.
            OnRitualChanged();
        }

        private void InitializeGodProgress()
        {
            // Covers every enum value, Gods.None included.
            foreach (Gods god in Enum.GetValues(typeof(Gods)))
            {
                GameManager.God.GetGodProgress(god).TotalRitualsToComplete = _totalRitualsPerGod;
            }
        }

        private void InitializeRitualProbability()
        {
            // Registry of every RitualConfiguration in the resource bank, sharing _ingredients so
            // ingredient use informs ritual probabilities.
            _rituals = new RitualRegistry(_ingredients, SingletonMonoBehaviour<GameManager>.Instance.ResourceBank.GetResourcesByType<RitualConfiguration>());
        }

        public void RefreshRitualStatuePairs()
        {
            GenerateRitualSelection(CompletedRitualsCount);
        }

        /// <summary>
        /// The argument is the number of rituals already done: Spawned passes
        /// CompletedRitualsCount, DebugStartRitual passes ritualNumber - 1 and Simulate passes a
        /// zero-based index. Works on the authority only. It refreshes registry probabilities,
        /// builds selectors from that progression entry, writes one ritual/reward/wrath triple per
        /// god into NetworkedRitualGodPairs and then rebuilds the local view directly.
        /// </summary>
        public void GenerateRitualSelection(int ritualNumber)
        {
            if (!HasStateAuthority) return;

            // Update probabilities
            _rituals.Refresh(ritualNumber);

            var config = _ritualProgression.GetRitualEntry(ritualNumber);
            var ritualSelector = CreateRitualSelector(config);

            // Rewards and wraths use separate selectors, and each one removes what it picks, so
            // two gods get different rewards in one pass until the pool empties and refills.
            var rewardSelector = CreateRewardSelector(ritualNumber, config, false);
            var wrathSelector = CreateRewardSelector(ritualNumber, config, true);
            
            // Emptied so each generation starts from nothing; capacity 7 covers Gods.None plus the
            // gods.
            NetworkedRitualGodPairs.Clear();
            var godData = CreateGodData();
            foreach (Gods god in Enum.GetValues(typeof(Gods)))
            {
                if (NetworkedRitualGodPairs.ContainsKey(god)) continue;
                // Gods.None gets Invalid ids; the view turns that into the empty ritual
                // SelectRitualForGod falls back to.
                if (god == Gods.None)
                {
                    NetworkedRitualGodPairs.Add(god, RuntimeRitualNetworkData.Invalid);
                    continue;
                }
                // Every god other than None must be one of the three in GodUtils.PossibleGods, or
                // First throws.
                var data = godData.First(gd => gd.God == god);
                var pair = new RuntimeRitualNetworkData();

                // One draw per god, with the previous completed ritual passed in.
                var ritual = ritualSelector.SelectRandomRitual(_previousRitual);
                pair.RitualId = ritual.ToNetworkResourceId();

                // Drawn at the god's own impact level; the selector steps down a level when
                // nothing matches.
                var reward = rewardSelector.SelectRandomReward(god, data.RewardImpactLevel);
                pair.RewardId = reward.ToNetworkResourceId();

                // A ritual with a fixed wrath skips the wrath selector, so the wrath carries no
                // source god.
                if (ritual.FixedWrath != null)
                {
                    pair.IncursWrathFrom = Gods.None;
                    pair.WrathId = ritual.FixedWrath.ToNetworkResourceId();
                }
                else
                {
                    // Wrath comes from the hostile god CreateGodData assigned: the draw is
                    // filtered by that god's flags but uses the receiving god's level.
                    var wrath = wrathSelector.SelectRandomReward(data.IncursWrathFrom, data.WrathImpactLevel);
                    pair.IncursWrathFrom = data.IncursWrathFrom;
                    pair.WrathId = wrath.ToNetworkResourceId();
                }
                
                NetworkedRitualGodPairs.Add(god, pair);
            }

            OnRitualStatuePairsChanged();
        }

        /// <summary>
        /// Random entries take every possible ritual from the registry; fixed entries keep only the
        /// listed configurations the registry marks IsPossible. The cast throws if the list holds
        /// another ScriptableObject type, and an empty result aborts generation with the exception
        /// below.
        /// </summary>
        private RandomRitualSelector CreateRitualSelector(RitualProgressionConfiguration.RitualEntry config)
        {
            var possibleRituals = new List<RitualData>();
            if (config.RitualSelection.IsRandom)
            {
                _rituals.LoadAllPossibleRituals(possibleRituals);
            }
            else
            {
                foreach (ScriptableObject ro in config.RitualSelection.PossibleRituals)
                {
                    var data = _rituals.GetRitual((RitualConfiguration)ro);
                    if (data.IsPossible) possibleRituals.Add(data);
                }
            }

            if (possibleRituals.Count == 0)
                throw new InvalidOperationException(
                    "[NetworkedRitual] No rituals are possible: none of their required items are reachable via the current ingredient sources. Check your IngredientSource components.");

            return new RandomRitualSelector(possibleRituals);
        }

        /// <summary>
        /// Fixed lists are used as configured, with none of the filters below. The random pool is
        /// every RitualRewardConfiguration that passes the ritual-number and player-count
        /// thresholds, matches the wrath flag, has not yet been granted if it is once-only, and is
        /// marked for random use. For example, a reward with RitualNumberThreshold 3 only enters
        /// the pool once ritualNumber is 3 or more.
        /// </summary>
        private RewardSelector CreateRewardSelector(int ritualNumber, RitualProgressionConfiguration.RitualEntry config, bool isWrath)
        {
            if (isWrath && !config.WrathSelection.IsRandom)
            {
                return new RewardSelector(config.WrathSelection.PossibleRewards);
            }
            if (!isWrath && !config.RewardSelection.IsRandom)
            {
                return new RewardSelector(config.RewardSelection.PossibleRewards);
            }

            var playerCount = GameManager.DifficultyPlayerCount;
            var allRewards = SingletonMonoBehaviour<GameManager>.Instance.ResourceBank.GetResourcesByType<RitualRewardConfiguration>();
            var filteredRewards = allRewards
                .Where(reward => ritualNumber >= reward.RitualNumberThreshold)
                .Where(reward => playerCount >= reward.PlayerCountThreshold)
                .Where(reward => reward.IsWrath == isWrath)
                .Where(r => !r.CanOnlyBeGivenOnce || !GameManager.Rewards.GrantedRewards.Contains(r))
                .Where(r => r.IncludeInRandomRewards)
                .ToList();
            return new RewardSelector(filteredRewards);
        }

        /// <summary>
        /// Requires exactly three possible gods, and godData has a slot for each one.
        /// </summary>
        private GodData[] CreateGodData()
        {
            var godData = new GodData[3];
            if (GodUtils.PossibleGods.Length != 3) throw new ArgumentException("Expected exactly 3 gods.");

            // A coin flip picks one of two rotations. With offset 1, god i takes wrath from god
            // i+1; with offset 2, from god i+2. For gods A, B, C that gives A←B, B←C, C←A or A←C,
            // B←A, C←B. Either way each god is the source for exactly one other god and never for
            // itself.
            var randomHostilities = UnityEngine.Random.value < 0.5f;
            // 1: 2 will be incursie from 0
            // 2: 0 will be incursie from 2
            
            var godProgress = new Analytics.GodProgress[3];
            for (int i = 0; i < GodUtils.PossibleGods.Length; i++)
            {
                godProgress[i] = GameManager.God.GetGodProgress(GodUtils.PossibleGods[i]);
            }
            // Sorted by completions, most first, so the index in this array becomes the impact
            // level.
            Array.Sort(godProgress, (left, right) => right.RitualsCompleted.CompareTo(left.RitualsCompleted));
            for (int i = 0; i < GodUtils.PossibleGods.Length; i++)
            {
                int wrathSourceOffset = randomHostilities ? 1 : 2;
                Gods incursionFrom = GodUtils.PossibleGods[(i + wrathSourceOffset) % 3];
                var gp = godProgress.First(gp => gp.God == GodUtils.PossibleGods[i]);
                // For example, with completions A=3, B=1, C=0, A gets (RewardImpactLevel)0, B gets
                // 1 and C gets 2. Before any completion every god gets level 0. Array.Sort is not
                // stable, so the order of tied gods is not fixed.
                var impactLevel = (RewardImpactLevel)(CompletedRitualsCount == 0 ? 0 : Array.IndexOf(godProgress, gp));
                godData[i] = new GodData { God = GodUtils.PossibleGods[i], IncursWrathFrom = incursionFrom, RewardImpactLevel = impactLevel, WrathImpactLevel = impactLevel};
            }
            
            return godData;
        }

        /// <summary>
        /// Clears the old dictionary in place, so anyone still holding it sees it empty, then
        /// builds a new one and hands it to Set.
        /// </summary>
        private void OnRitualStatuePairsChanged()
        {
            RitualGodPairs.Value.Clear();
            var newValue = new Dictionary<Gods, RuntimeRitual>();
            foreach (var kvp in NetworkedRitualGodPairs)
            {
                var networkData = kvp.Value;
                newValue.Add(kvp.Key, null);

                if (kvp.Key == Gods.None)
                {
                    newValue[kvp.Key] = new RuntimeRitual {
                        Ritual = null,
                        Reward = null,
                        Wrath = null,
                        IncursWrathFrom = Gods.None,
                    };
                    continue;
                }

                // Invalid ids become null and are not looked up.
                var ritual = networkData.RitualId == ResourceBank.InvalidResourceId
                    ? null
                    : GameManager.GetResource<RitualConfiguration>( networkData.RitualId);
                var reward = networkData.RewardId == ResourceBank.InvalidResourceId
                    ? null
                    : GameManager.GetResource<RitualRewardConfiguration>(networkData.RewardId);
                var wrath = networkData.WrathId == ResourceBank.InvalidResourceId
                    ? null
                    : GameManager.GetResource<RitualRewardConfiguration>(networkData.WrathId);

                var runtimeRitual = new RuntimeRitual
                {
                    Ritual = ritual,
                    Reward = reward,
                    Wrath = wrath,
                    IncursWrathFrom = networkData.IncursWrathFrom,
                    ComputedRequirements = networkData.RequiredRitualItems.Select(item =>
                        new RitualItem(GameManager.GetResource<ItemData>(item.ItemDataGuid), item.Amount)).ToList(),
                    CurrentIngredients = TransformItemsToRitualItems(_ritualItems),
                };

                newValue[kvp.Key] = runtimeRitual;
            }
            
            // Set Value!
            RitualGodPairs.Set(newValue);
        }

        /// <summary>
        /// Debug method to manually start a ritual with one selected based on current god.
        /// </summary>
        public void DebugStartRitual(int ritualNumber = 0, Gods god = Gods.None, RitualConfiguration ritual = null)
        {
            // With Gods.None a random god is chosen.
            _godToSelect = god == Gods.None ? GodUtils.GetRandomGod() : god;
            // A ritualNumber of 0 or less means the one after the current ritual; with current 2,
            // DebugStartRitual() starts number 3.
            _nextRitualNumber = ritualNumber > 0 ? ritualNumber : CurrentRitualNumber + 1;
            
            // A given ritual skips the Select phase. Unlike ActivateRitualForGod, this method
            // neither checks the current phase nor sets a callback.
            if (ritual != null)
            {
                _selectedRitual = SelectManualRitual(_nextRitualNumber, ritual);
                _activationPhase = RitualActivationPhase.Prepare;
            }
            else
            {
                // For example, with current 2, DebugStartRitual(5) regenerates the offers for 4
                // rituals done, and the Select phase then picks the new pair for the god.
                if (ritualNumber > 0 && ritualNumber != CurrentRitualNumber)
                {
                    GenerateRitualSelection(ritualNumber - 1);
                }

                _activationPhase = RitualActivationPhase.Select;
            }
        }

        /// <summary>
        /// Uses the ritual even when CanBeSelected fails, after only a warning. Reward and wrath
        /// are drawn at Medium for the god current at call time, and the money cost is set right
        /// away.
        /// </summary>
        private RuntimeRitual SelectManualRitual(int ritualNumber, RitualConfiguration ritual)
        {
            if (!CanBeSelected(ritual))
            {
                Debug.LogWarning($"{ritual.name}: manually set but would not be selected!");
            }

            var config = _ritualProgression.GetRitualEntry(ritualNumber);
            var rewardSelector = CreateRewardSelector(ritualNumber, config, false);
            var wrathSelector = CreateRewardSelector(ritualNumber, config, true);
            return new RuntimeRitual {
                RitualNumber = ritualNumber,
                Ritual = ritual,
                Reward = rewardSelector.SelectRandomReward(GameManager.God.CurrentGod, RewardImpactLevel.Medium),
                Wrath = wrathSelector.SelectRandomReward(GameManager.God.CurrentGod, RewardImpactLevel.Medium),
                IncursWrathFrom = Gods.None,
                ComputedRequirements = ComputeRequirementsFromRegistry(ritual),
                CurrentIngredients = new (),
                MoneyRequired = CalculateMoneyRequired(ritualNumber),
                MoneySupplied = 0,
            };
        }
        
        /// <summary>
        /// Runs numberOfRituals rituals back to back as a coroutine, without the activation phases.
        /// Each pass regenerates the offers, picks one non-None god and grants its wrath, waits a
        /// second, registers ritual and ingredient use as if fully paid, grants the reward and
        /// records completion.
        /// </summary>
        public void Simulate(int numberOfRituals)
        {
            StartCoroutine(StartSimulation());
            return;

            IEnumerator StartSimulation()
            {
                for (int currentRitual = 0; currentRitual < numberOfRituals; currentRitual++)
                {
                    var ritualNumber = currentRitual + 1;
                    Debug.Log("");
                    Debug.Log($"[{currentRitual}] --- Start Ritual");
                    
                    GenerateRitualSelection(currentRitual);
                    
                    // Range with ints excludes the upper bound, so this is 0 to 2: the index among
                    // non-None entries in dictionary enumeration order.
                    var randomRitual = UnityEngine.Random.Range(0, 3);
                    int i = 0;
                    Gods god = Gods.None;
                    RuntimeRitual runtimeRitual = null;
                    foreach (var kvp in RitualGodPairs.Value)
                    {
                        if (kvp.Key == Gods.None)
                            continue;

                        var ritualData = _rituals.GetRitual(kvp.Value.Ritual);
                        if (i++ == randomRitual)
                        {
                            god = kvp.Key;
                            runtimeRitual = kvp.Value;
                        }

                        Debug.Log(
                            $"[{currentRitual}] Ritual selected: {kvp.Value.Ritual.RitualName} (complexity: {ritualData.Complexity}, max_novelty: {ritualData.MaxNoveltyFactor}, total_novelty: {ritualData.TotalNoveltyFactor})" +
                            $"      God: {kvp.Key} | Reward: {kvp.Value.Reward?.name} | Wrath: {kvp.Value.Wrath?.name}");
                    }

                    // Thrown inside the coroutine when fewer than randomRitual + 1 non-None
                    // entries exist.
                    if (runtimeRitual == null)
                    {
                        throw new ArgumentException("No ritual for simulation to complete :(");
                    }

                    var ritualRuntime = _rituals.GetRitual(runtimeRitual.Ritual);
                    Debug.Log($"[{currentRitual}] Completing ritual: {god} - {runtimeRitual.Ritual.RitualName} (complexity: {ritualRuntime.Complexity} - previous complexity: {_previousRitual?.Complexity})");
                    
                    // Apply reward/wrath
                    if (runtimeRitual.Wrath != null)
                    {
                        GameManager.Rewards.GrantReward(runtimeRitual.Wrath, default);
                    }

                    yield return new WaitForSeconds(1);
                    
                    // Finish
                    _rituals.RegisterUse(runtimeRitual.Ritual, ritualNumber);
                    runtimeRitual.MoneyRequired = CalculateMoneyRequired(ritualNumber);
                    runtimeRitual.MoneySupplied = runtimeRitual.MoneyRequired;
                    runtimeRitual.ComputedRequirements = ComputeRequirementsFromRegistry(runtimeRitual.Ritual);
                    foreach (var required in runtimeRitual.ComputedRequirements)
                    {
                        _ingredients.RegisterUse(required.ItemData, ritualNumber);
                    }

                    if (runtimeRitual.Reward != null)
                    {
                        GameManager.Rewards.GrantReward(runtimeRitual.Reward, default);
                    }

                    // Bumped directly here; when CompletedRituals changes,
                    // OnRitualsCompletedChanged recounts it from the list.
                    GameManager.God.GetGodProgress(god).RitualsCompleted++;
                    CompleteRitual(runtimeRitual.Ritual, god);
                    _previousRitual = ritualRuntime;
                    
                    Debug.Log($"[{currentRitual}] --- Finish Ritual");
                    yield return new WaitForSeconds(1);
                }
            }
        }

        /// <summary>
        /// Authority-only. A request made while an activation is running is dropped, not queued.
        /// </summary>
        public void ActivateRitualForGod(Gods god, Action onRitualActivated = null)
        {
            if (!HasStateAuthority) return;
            if (_activationPhase != RitualActivationPhase.None) return;

            _godToSelect = god;
            _activationPhase = RitualActivationPhase.Select;        
            _nextRitualNumber = CurrentRitualNumber + 1;
            _activationCompleteCallback = onRitualActivated;
        }

        public override void FixedUpdateNetwork()
        {
            // Runs only on forward ticks of the authority, so resimulated ticks never repeat
            // grants or registrations.
            if (!Runner.IsForward || !HasStateAuthority)
                return;

            switch (_activationPhase)
            {
                // Each phase takes at least one tick: Select on tick N, Prepare on N+1, and then
                // Activate once the one-second timer has run out.
                case RitualActivationPhase.Select:
                    // Restore God!
                    GameManager.God.SetGod(_godToSelect);
                    // SelectRitualForGod reads CurrentGod, so SetGod has to come first.
                    _selectedRitual = SelectRitualForGod();
                    // SelectRitualForGod returns the RuntimeRitual object stored in
                    // RitualGodPairs, so this sets the number on that entry.
                    _selectedRitual.RitualNumber = _nextRitualNumber;
                    Debug.Log($"Selected Ritual {_selectedRitual.RitualNumber} {_selectedRitual.Ritual?.RitualName} {_selectedRitual.Reward?.RewardDescription} {_selectedRitual.Wrath?.RewardDescription}");
                    _activationPhase = RitualActivationPhase.Prepare;
                    break;

                case RitualActivationPhase.Prepare:
                    // Restore God!
                    GameManager.God.SetGod(_godToSelect);
                    PrepareForActivation(_selectedRitual);
                    _activationDelay = TickTimer.CreateFromSeconds(Runner, 1f);
                    _activationPhase = RitualActivationPhase.Activate;
                    break;

                case RitualActivationPhase.Activate:
                    // Also true when the timer is not running at all.
                    if (_activationDelay.ExpiredOrNotRunning(Runner))
                    {
                        _activationDelay = TickTimer.None;
                        StartRitual(_selectedRitual);
                        _activationCompleteCallback?.Invoke();
                        // Back to None so the next ActivateRitualForGod call is accepted.
                        _activationPhase = RitualActivationPhase.None;
                    }
                    break;
            }
        }
        
        private enum RitualActivationPhase
        {
            None,
            Select,
            Prepare,
            Activate,
        }

        /// <summary>
        /// Falls back to the Gods.None entry, whose Ritual is null, and returns null when that
        /// entry is missing too.
        /// </summary>
        private RuntimeRitual SelectRitualForGod()
        {
            var currentGod = GameManager.God?.CurrentGod ?? Gods.None;
            Debug.Log($"Set Ritual Based On Current God: {currentGod}");
            if (RitualGodPairs.Value.TryGetValue(currentGod, out var ritual))
            {
                return ritual;
            }

            return RitualGodPairs.Value.GetValueOrDefault(Gods.None);
        }
        
        /// <summary>
        /// Grants the wrath at preparation, one tick before the ritual starts, and registers the
        /// ritual's use under its number.
        /// </summary>
        private void PrepareForActivation(RuntimeRitual ritual)
        {
            _ritualItems.Clear();
            if (ritual.Wrath != null)
            {
                GameManager.Rewards.GrantReward(ritual.Wrath, default);
            }
            _rituals.RegisterUse(ritual.Ritual, ritual.RitualNumber);
        }

        /// <summary>
        /// Writes the selected ritual into the networked state with its requirements and money cost,
        /// shows the wrath granted at preparation, and moves the game into the ritual.
        /// </summary>
        private void StartRitual(RuntimeRitual ritual)
        {
            // ActiveRitual is a ref into networked state, so this assignment writes the replicated
            // struct.
            ActiveRitual = new RuntimeRitualNetworkData
            {
                RitualNumber = ritual.RitualNumber,
                RitualId = ritual.Ritual.ToNetworkResourceId(),
                RewardId = ritual.Reward.ToNetworkResourceId(),
                WrathId = ritual.Wrath.ToNetworkResourceId(),
                IncursWrathFrom = ritual.IncursWrathFrom,
                MoneyRequired = CalculateMoneyRequired(ritual.RitualNumber),
                MoneySupplied = 0,
            };

            // Requirements are rolled at random here, at start, not when the ritual is selected.
            var requirements = ComputeRequirementsFromRegistry(ritual.Ritual);
            ReplaceItems(ActiveRitualRequiredItems, requirements.Select(item => new NetworkedRitualItem(item.ItemData, item.Amount)));
            ActiveRitualCurrentItems.Clear();
            foreach (var required in requirements)
            {
                _ingredients.RegisterUse(required.ItemData, ritual.RitualNumber);
            }

            // Called directly so ActiveRuntimeRitual already holds the new data when its analytics
            // are replaced.
            OnRitualChanged();
            // A new ritual starts its own analytics instead of carrying over the previous one's.
            ActiveRuntimeRitual.Value.AnalyticsData = new RitualAnalyticsData { RitualStartTime = Time.unscaledTime };
            AnalyticsEvents.RitualStartedEvent.Publish();

            // Every peer, the authority included, shows the popup after _wrathPopupDelay.
            RPC_ShowWrathPopup(ritual.Wrath.ToNetworkResourceId(), ritual.IncursWrathFrom);
            SingletonMonoBehaviour<GameManager>.Instance.GameStateManager.UpdateGameState(GameStateManager.GameState.RitualInProgress);
        }

        /// <summary>
        /// Clears and refills the given networked list in the items' order.
        /// </summary>
        private static void ReplaceItems(NetworkLinkedList<NetworkedRitualItem> list, IEnumerable<NetworkedRitualItem> items)
        {
            list.Clear();
            foreach (var item in items)
            {
                list.Add(item);
            }
        }

        /// <summary>
        /// Costs 1 + 2 × (n − 1), with n of 1 or less costing 1: ritual 1 costs 1, ritual 2 costs
        /// 3, ritual 5 costs 9.
        /// </summary>
        private int CalculateMoneyRequired(int ritualNumber)
        {
            var previousRitualCount = Mathf.Max(ritualNumber - 1, 0);
            return 1 + previousRitualCount * 2;
        }

        /// <summary>
        /// Runs when ActiveRitual or either item list changes, and also directly after StartRitual
        /// and in Spawned. It rebuilds the whole view from networked state.
        /// </summary>
        private void OnRitualChanged()
        {
            var previousRitual = ActiveRuntimeRitual.Value;
            var runtimeRitual = new RuntimeRitual
            {
                RitualNumber = ActiveRitual.RitualNumber,
                Ritual = GameManager.GetResource<RitualConfiguration>(ActiveRitual.RitualId),
                Reward = GameManager.GetResource<RitualRewardConfiguration>(ActiveRitual.RewardId),
                Wrath = GameManager.GetResource<RitualRewardConfiguration>(ActiveRitual.WrathId),
                IncursWrathFrom = ActiveRitual.IncursWrathFrom,
                ComputedRequirements = ActiveRitualRequiredItems.Select(item =>
                    new RitualItem(GameManager.GetResource<ItemData>(item.ItemDataGuid), item.Amount)).ToList(),
                CurrentIngredients = ActiveRitualCurrentItems.Select(item =>
                    new RitualItem(GameManager.GetResource<ItemData>(item.ItemDataGuid), item.Amount)).ToList(),
                MoneyRequired = ActiveRitual.MoneyRequired,
                MoneySupplied = ActiveRitual.MoneySupplied,
            };
            if (previousRitual != null)
            {
                runtimeRitual.AnalyticsData = previousRitual.AnalyticsData;
            }
            ActiveRuntimeRitual.Set(runtimeRitual);
            Debug.Log($"{ActiveRuntimeRitual.Value.Ritual?.RitualName} {ActiveRuntimeRitual.Value.Reward?.RewardDescription} {ActiveRuntimeRitual.Value.Wrath?.RewardDescription}");
        }

        /// <summary>
        /// Returns an empty list for a null ritual or null RequiredItems. Each requirement slot
        /// with a positive amount draws its units at random from its listed items that still have
        /// stock.
        /// </summary>
        private List<RitualItem> ComputeRequirementsFromRegistry(RitualConfiguration ritual)
        {
            if (ritual == null || ritual.RequiredItems == null)
            {
                return new List<RitualItem>();
            }

            // Calculate requirements from the registry scaled by the current ingredients available.
            var availableAmounts = GameManager.IngredientSources.GetMaxIngredients(ritual.Difficulty);
            var computedAmounts = new Dictionary<ItemData, int>();
            var orderedItems = new List<ItemData>();
            var random = new System.Random();

            foreach (var required in ritual.RequiredItems)
            {
                if (required == null || required.Amount <= 0) continue;

                // Null items and items with no stock are dropped, and duplicates count once.
                var candidates = required.Items
                    .Where(item => item != null && availableAmounts.TryGetValue(item, out int amount) && amount > 0)
                    .Distinct()
                    .ToList();

                long availableForRequirement = 0;
                foreach (var candidate in candidates)
                {
                    availableForRequirement += availableAmounts[candidate];
                }

                // Target is the player-scaled count, capped by the total stock of the candidates.
                // For example, Amount 8 with 2 of 4 players gives 4; with X at 1 and Y at 5 the
                // target stays 4, and draws X, Y, Y, Y yield X:1 and Y:3.
                int instancesToConfigure = (int)Math.Min(GetScaledRequiredCount(required.Amount), availableForRequirement);
                while (instancesToConfigure > 0 && candidates.Count > 0)
                {
                    int candidateIndex = random.Next(candidates.Count);
                    var candidate = candidates[candidateIndex];

                    if (!computedAmounts.ContainsKey(candidate))
                    {
                        computedAmounts[candidate] = 0;
                        orderedItems.Add(candidate);
                    }

                    computedAmounts[candidate]++;
                    // Decrements the dictionary from GetMaxIngredients, so later slots of the same
                    // ritual see the reduced stock.
                    availableAmounts[candidate]--;
                    instancesToConfigure--;

                    if (availableAmounts[candidate] <= 0)
                    {
                        // An item with no stock left leaves the draw, so the loop ends once the
                        // candidates run out.
                        candidates.RemoveAt(candidateIndex);
                    }
                }
            }

            // Items appear in the order they were first drawn.
            return orderedItems.Select(item => new RitualItem(item, computedAmounts[item])).ToList();
        }

        // Required ingredient counts scale linearly with player count:
        // solo (1 player) -> 25%, duos (2) -> 50%, trios (3) -> 75%, four -> 100%.
        private int GetScaledRequiredCount(int configuredAmount)
        {
            var playerCount = GameManager.DifficultyPlayerCount;

            // The multiplication is done in integers before the float division. The result is
            // rounded up and is at least 1; for example, 5 with 1 of 4 players gives ceil(1.25) =
            // 2.
            return Mathf.Max(1, Mathf.CeilToInt(configuredAmount * playerCount / (float)GameManager.MaxPlayerCount));
        }

        /// <summary>
        /// Used by SelectManualRitual to warn when it forces a ritual.
        /// </summary>
        private bool CanBeSelected(RitualConfiguration ritual)
        {
            if (ritual == null || ritual.RequiredItems == null)
            {
                return false;
            }

            // Rituals flagged as play-once are excluded once they have been completed.
            if (ritual.PlayOnlyOnce && HasBeenCompleted(ritual))
            {
                return false;
            }

            // Without a feasibility check, any ritual that has RequiredItems and is not excluded
            // as play-once passes.
            if (!ritual.RequiresFeasibilityCheck)
            {
                return true;
            }

            var availableAmounts = GameManager.IngredientSources.GetMaxIngredients(ritual.Difficulty);
            bool hasRequirements = false;

            foreach (var required in ritual.RequiredItems)
            {
                if (required == null || required.Amount <= 0) continue;
                hasRequirements = true;

                bool hasAvailableCandidate = false;
                foreach (var item in required.Items)
                {
                    if (item != null && availableAmounts.TryGetValue(item, out var amount) && amount > 0)
                    {
                        hasAvailableCandidate = true;
                        break;
                    }
                }

                if (!hasAvailableCandidate)
                {
                    return false;
                }
            }

            // Every slot with a positive amount needs at least one item in stock, and there must
            // be at least one such slot.
            return hasRequirements;
        }

        /// <summary>
        /// Matches by resource id across all gods.
        /// </summary>
        private bool HasBeenCompleted(RitualConfiguration ritual)
        {
            var ritualId = ritual.ToNetworkResourceId();
            return CompletedRituals.Any(cr => cr.RitualId == ritualId);
        }

        /// <summary>
        /// Authority-only, and needs both a current god and an active ritual. It publishes the
        /// finished event before recording the completion.
        /// </summary>
        public void RegisterActiveRitualCompleted()
        {
            if (!HasStateAuthority) return;

            var currentGod = GameManager.God?.CurrentGod ?? Gods.None;
            var currentRitual = ActiveRuntimeRitual?.Value?.Ritual;
            if (currentGod == Gods.None || currentRitual == null) return;
            
            AnalyticsEvents.RitualFinishedEvent.Publish(ActiveRuntimeRitual.Value, false);
            CompleteRitual(currentRitual, currentGod);
        }
        
        /// <summary>
        /// Appends to CompletedRituals, which holds at most 32 entries, and leaves ActiveRitual
        /// untouched. It also sets _previousRitual for the next selection.
        /// </summary>
        public void CompleteRitual(RitualConfiguration ritualConfiguration, Gods god)
        {
            if (!HasStateAuthority) return;

            var ritualId = ritualConfiguration.ToNetworkResourceId();
            CompletedRituals.Add(new CompletedRitualNetworkData(god, ritualId));
            _previousRitual = _rituals.GetRitual(ritualConfiguration);
        }

        private void OnRitualsCompletedChanged()
        {
            foreach (Gods god in Enum.GetValues(typeof(Gods)))
            {
                // Recounts from the list, overwriting any direct increments such as the one in
                // Simulate.
                GameManager.God.GetGodProgress(god).RitualsCompleted = CompletedRituals.Count(ritual => ritual.God == god);
            }
            Analytics.GodProgressUpdatedEvent.Publish();
        }

        public List<NetworkedRitualItem> TransformItemsToNetworkedRitualItems(List<ItemData> ingredientsInRitual)
        {
            // Returns null on peers without state authority.
            if (!HasStateAuthority) return null;

            return TransformItemsToRitualItems(ingredientsInRitual)
                .Select(item => new NetworkedRitualItem(item.ItemData, item.Amount))
                .ToList();
        }

        /// <summary>
        /// Groups equal items into counts in order of first appearance: [A, A, B] becomes (A, 2),
        /// (B, 1).
        /// </summary>
        private List<RitualItem> TransformItemsToRitualItems(List<ItemData> ingredientsInRitual)
        {
            if (!HasStateAuthority) return null;

            return ingredientsInRitual
                .GroupBy(item => item)
                .Select(group => new RitualItem(group.Key, group.Count()))
                .ToList();
        }

        /// <summary>
        /// Stores the caller's list itself, and writing the grouped counts to the networked list
        /// triggers OnRitualChanged.
        /// </summary>
        public void SetRitualItems(List<ItemData> items)
        {
            _ritualItems = items;
            ReplaceItems(ActiveRitualCurrentItems, TransformItemsToNetworkedRitualItems(items));
        }

        public void SupplyMoney(int amountOfMoney)
        {
            if (!HasStateAuthority) return;

            var runtimeRitual = ActiveRuntimeRitual.Value;
            // Clamped to the range 0 to MoneyRequired, so a negative amount refunds only down to
            // 0. For example, with 5 required and 4 supplied, adding 3 gives 5.
            runtimeRitual.MoneySupplied = Mathf.Clamp(runtimeRitual.MoneySupplied + amountOfMoney, 0, runtimeRitual.MoneyRequired);
            // Writes through the ref into networked state, which triggers a rebuild of the view
            // with the same value.
            ActiveRitual.MoneySupplied = runtimeRitual.MoneySupplied;
            Debug.Log($"Money supplied: {amountOfMoney} ({runtimeRitual.MoneySupplied}/{runtimeRitual.MoneyRequired})");
        }
        
        /// <summary>
        /// Sent by the state authority and run on all peers; the id passed in is the wrath's.
        /// </summary>
        [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
        private void RPC_ShowWrathPopup(ushort ritualId, Gods god)
        {
            StartCoroutine(ShowWrathPopupWithDelay(ritualId, god));
        }

        private IEnumerator ShowWrathPopupWithDelay(ushort ritualId, Gods god)
        {
            yield return new WaitForSeconds(_wrathPopupDelay);
            // An Invalid id shows nothing.
            if (ritualId != ResourceBank.InvalidResourceId)
            {
                var wrath = GameManager.GetResource<RitualRewardConfiguration>(ritualId);
                GameManager.Rewards.ShowWrathPopup(wrath, god);
            }
        }

        /// <summary>
        /// One god's plan for one generation; CreateGodData sets both levels to the same value.
        /// </summary>
        private struct GodData
        {
            public Gods God;
            public Gods IncursWrathFrom;
            public RewardImpactLevel RewardImpactLevel;
            public RewardImpactLevel WrathImpactLevel;


            public override string ToString()
            {
                return $"GodData: {God} / {IncursWrathFrom} / {RewardImpactLevel} / {WrathImpactLevel}";
            }
        }

        /// <summary>
        /// Draws without replacement: each pick leaves the pool, and the pool refills from
        /// _allRewards only when it is completely empty.
        /// </summary>
        private class RewardSelector
        {
            private readonly List<RitualRewardConfiguration> _allRewards;
            private readonly List<RitualRewardConfiguration> _allCandidates = new();
            private readonly List<RitualRewardConfiguration> _activeCandidates = new();

            public RewardSelector(List<RitualRewardConfiguration> allRewards)
            {
                // Keeps the caller's list for refills, while _allCandidates gets its own copy.
                _allRewards = allRewards;
                _allCandidates.AddRange(allRewards);
            }

            /// <summary>
            /// Tries the requested level and then each lower level down to Low. It returns null
            /// when nothing for this god is left in the current pool at or below that level.
            /// </summary>
            public RitualRewardConfiguration SelectRandomReward(Gods god, RewardImpactLevel impactLevel)
            {
                if (_allCandidates.Count == 0)
                {
                    _allCandidates.AddRange(_allRewards);
                }

                var level = impactLevel;
                var selected = SelectReward(god, level);

                // Falls back one impact level at a time down to Low. This returns null only
                // when no candidate for this god exists at or below the requested level.
                while (selected == null && level > RewardImpactLevel.Low)
                {
                    level = level - 1;
                    selected = SelectReward(god, level);
                }

                if (selected != null)
                {
                    _allCandidates.Remove(selected);
                }

                return selected;
            }

            private RitualRewardConfiguration SelectReward(Gods god, RewardImpactLevel level)
            {
                _activeCandidates.Clear();
                // Casts the god to GodFlags, so the two enums' bit values must line up; HasFlag
                // needs every bit of godFlags set in the reward's mask.
                var godFlags = (GodFlags)god;
                foreach (var candidate in _allCandidates)
                {
                    if (candidate.GodsThatCanGiveThisReward.HasFlag(godFlags) && candidate.ImpactLevel == level)
                    {
                        _activeCandidates.Add(candidate);
                    }
                }

                if (_activeCandidates.Count == 0)
                {
                    return null;
                }

                // Picks uniformly among the matches.
                return _activeCandidates[UnityEngine.Random.Range(0, _activeCandidates.Count)];
            }
        }
        
        /// <summary>
        /// Holds one entry per god plus Gods.None, up to 7; any change rebuilds RitualGodPairs.
        /// </summary>
        [Networked, Capacity(7), OnChangedRender(nameof(OnRitualStatuePairsChanged))] private NetworkDictionary<Gods, RuntimeRitualNetworkData> NetworkedRitualGodPairs { get; }
        /// <summary>
        /// Returned by ref, so field writes such as MoneySupplied change networked state in place.
        /// </summary>
        [Networked, OnChangedRender(nameof(OnRitualChanged))] private ref RuntimeRitualNetworkData ActiveRitual => ref MakeRef<RuntimeRitualNetworkData>();
        /// <summary>
        /// Holds up to 32 entries; a change recounts every god's progress.
        /// </summary>
        [Networked, Capacity(32), OnChangedRender(nameof(OnRitualsCompletedChanged))] private NetworkLinkedList<CompletedRitualNetworkData> CompletedRituals { get; }

        /// <summary>
        /// The active ritual's item lists live here rather than in RuntimeRitualNetworkData: a
        /// get-only collection on the behaviour gets its storage at spawn.
        /// </summary>
        [Networked, Capacity(RuntimeRitualNetworkData.MaxRitualItems), OnChangedRender(nameof(OnRitualChanged))]
        private NetworkLinkedList<NetworkedRitualItem> ActiveRitualCurrentItems { get; }
        /// <summary>
        /// Filled by StartRitual with the rolled requirements and read by OnRitualChanged.
        /// </summary>
        [Networked, Capacity(RuntimeRitualNetworkData.MaxRitualItems), OnChangedRender(nameof(OnRitualChanged))]
        private NetworkLinkedList<NetworkedRitualItem> ActiveRitualRequiredItems { get; }

        /// <summary>
        /// Explicit 8-byte layout: God at offset 0, RitualId at offset 4, and the last 2 bytes
        /// unused.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 8)]
        private struct CompletedRitualNetworkData : INetworkStruct
        {
            [FieldOffset(0)]
            public Gods God;

            [FieldOffset(4)]
            public ushort RitualId;

            public CompletedRitualNetworkData(Gods god, ushort ritualId)
            {
                God = god;
                RitualId = ritualId;
            }
        }
    }
}
