/*
 * Networked store of tunable game settings. Spawned registers each local ValueReference under a
 * SharedGameValue key. Each reference takes the next slot in one of three NetworkArrays, chosen by
 * its value type. The configured defaults are applied afterwards. A local change is copied into
 * its slot through a subscription, and when an array changes on render every registered value of
 * that type is overwritten from the network, with differing values logged. Slots come from
 * registration order, so that order must match on every peer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fusion;
using Bralezo.Scripts.Utils.ValueReferences;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.GameValues
{
    /// <summary>
    /// One stop shop for values that are networked and that might need to be accessed by multiple objects.
    /// </summary>
    [DefaultExecutionOrder(-10000000)]
    public class SharedGameValues : NetworkBehaviour
    {
        /// <summary>
        /// InitializeDefaultValues calls this unconditionally, so it must be assigned in the
        /// inspector.
        /// </summary>
        [SerializeField] private SharedGameValueConfiguration _defaultGameValues;
        
        /// <summary>
        /// Slot i mirrors _floatValues[i]. Capacity 16 limits how many float references can be
        /// registered.
        /// </summary>
        [Networked, OnChangedRender(nameof(OnNetworkedFloatValuesChangedRender))] [Capacity(16)] [field: DrawIf("IsEditorWritable", true)] private NetworkArray<float> NetworkedFloatValues { get; }
        [Networked, OnChangedRender(nameof(OnNetworkedIntValuesChangedRender))] [Capacity(16)] [field: DrawIf("IsEditorWritable", true)] private NetworkArray<int> NetworkedIntValues { get; }
        /// <summary>
        /// Five ValueReference&lt;bool&gt; properties are registered, filling five of the six
        /// slots.
        /// </summary>
        [Networked, OnChangedRender(nameof(OnNetworkedBoolValuesChangedRender))] [Capacity(6)] [field: DrawIf("IsEditorWritable", true)] private NetworkArray<bool> NetworkedBoolValues { get; }

        /// <summary>
        /// Dictionary containing all shared game values. Useful to iterate over all values, for example to display a
        /// UI with an entry for every value.
        /// </summary>
        public Dictionary<SharedGameValue, ValueReference> AllValues => _allValues;

        /// <summary>
        /// The typed lists hold the same references as this map. A reference's position in its list
        /// is its slot in the matching network array.
        /// </summary>
        private readonly Dictionary<SharedGameValue, ValueReference> _allValues = new();
        private readonly List<ValueReference<float>> _floatValues = new();
        private readonly List<ValueReference<int>> _intValues = new();
        private readonly List<ValueReference<bool>> _boolValues = new();

        #region Config Values

        /// <summary>
        /// InitializeDefaultValues forces this to true when the runner is in single mode, after the
        /// configured defaults are applied.
        /// </summary>
        public ValueReference<bool> SinglePlayerMode { get; } = new(false);

        public ValueReference<bool> UseFixedDifficultyPlayerCount { get; } = new(false);
        
        public IntValue DifficultyPlayerCount { get; } = new(1);

        [Tooltip("Should levers behave as toggleable lever instead of requiring hold?")]
        public ValueReference<bool> ToggleLevers { get; } = new(false);
        
        public FloatValue PlayerMovementSpeed { get; } = new(1);
        
        [Tooltip("Multiplier for how fast money burns down during ritual.")]
        public FloatValue MoneyBurnRate { get; } = new(1);
        
        [Tooltip("Maximum % of tables that can be occupied.")]
        public FloatValue RestaurantMaxTableOccupancy { get; } = new(0.5f);
        
        [Tooltip("Maximum customers in a single party (usually one table).")]
        public IntValue RestaurantMaxPartySize { get; } = new(2);
        
        public ValueReference<bool> SprintingIsSuspicious { get; } = new(false);
        
        public ValueReference<bool> ToggleHallwayFire { get; } = new(false);
        
        public FloatValue BloodSpawnMultiplier { get; } = new(1);
        
        [Tooltip("How long does it take for police to arrive on the scene.")]
        public FloatValue PoliceArrivalTime { get; } = new(60f);

        [Tooltip("How long does police stay investigating.")]
        public FloatValue PoliceInvestigationTime { get; } = new(120f);
        
        [Tooltip("How long does police take to leave the scene (cooldown period).")]
        public FloatValue PoliceCooldownTime { get; } = new(30f);
        
        [Tooltip("Multiplier for how fast suspicion increases by default.")]
        public FloatValue CustomerSuspicionIncreaseRate { get; } = new(1f);
        
        [Tooltip("Multiplier for how fast suspicion decreases by default.")]
        public FloatValue CustomerSuspicionDecreaseRate { get; } = new(1f);

        public FloatValue CustomerVisionDistance { get; } = new(1);
        
        public FloatValue CustomerVisionCone { get; } = new(1);
        
        public FloatValue CustomerMovementSpeed { get; } = new(1);
        
        #endregion
        
        /// <summary>
        /// The call order fixes the slots. For example, the bools land as
        /// UseFixedDifficultyPlayerCount 0, ToggleLevers 1, SprintingIsSuspicious 2,
        /// ToggleHallwayFire 3 and SinglePlayerMode 4. Reordering these calls changes which slot
        /// each value reads. Defaults are applied last, so every value they change already has a
        /// slot.
        /// </summary>
        public override void Spawned()
        {
            Register(SharedGameValue.PlayerMovementSpeed, PlayerMovementSpeed);
            Register(SharedGameValue.CustomerVisionDistance, CustomerVisionDistance);
            Register(SharedGameValue.CustomerVisionCone, CustomerVisionCone);
            Register(SharedGameValue.MoneyBurnRate, MoneyBurnRate);
            Register(SharedGameValue.CustomerMovementSpeed, CustomerMovementSpeed);
            Register(SharedGameValue.RestaurantMaxPartySize, RestaurantMaxPartySize);
            Register(SharedGameValue.CustomerSuspicionIncreaseRate, CustomerSuspicionIncreaseRate);
            Register(SharedGameValue.CustomerSuspicionDecreaseRate, CustomerSuspicionDecreaseRate);
            Register(SharedGameValue.RestaurantMaxTableOccupancy, RestaurantMaxTableOccupancy);
            Register(SharedGameValue.UseFixedDifficultyPlayerCount, UseFixedDifficultyPlayerCount);
            Register(SharedGameValue.ToggleLevers, ToggleLevers);
            Register(SharedGameValue.PoliceArrivalTime, PoliceArrivalTime);
            Register(SharedGameValue.PoliceInvestigationTime, PoliceInvestigationTime);
            Register(SharedGameValue.PoliceCooldownTime, PoliceCooldownTime);
            Register(SharedGameValue.SprintingIsSuspicious, SprintingIsSuspicious);
            Register(SharedGameValue.BloodSpawnMultiplier, BloodSpawnMultiplier);
            Register(SharedGameValue.DifficultyPlayerCount, DifficultyPlayerCount);
            Register(SharedGameValue.ToggleHallwayFire, ToggleHallwayFire);
            Register(SharedGameValue.SinglePlayerMode, SinglePlayerMode);

            InitializeDefaultValues();
        }
        
        /// <summary>
        /// Set initial values for networked values.
        /// This should be done since OnGameValuesChanged will not be fired on joining clients.
        /// </summary>
        private void InitializeDefaultValues()
        {
            // Initialize default values that can be modified by the editor.
            _defaultGameValues.ApplyAll(this);
            
            // The runner's mode overrides whatever the configuration set for SinglePlayerMode. In
            // other modes, the configured or initial value stays.
            if (Runner.GameMode == GameMode.Single)
            {
                SinglePlayerMode.Set(true);
            }
        }

        private void Register(SharedGameValue gameValue, ValueReference reference)
        {
            // Assignment by indexer, so registering a key twice replaces the reference in the map
            // while the typed list below still gains another slot.
            _allValues[gameValue] = reference;
            
            // A reference matching none of the three cases is only stored in the map and gets no
            // networked slot.
            switch (reference)
            {
                case ValueReference<float> floatValue:
                    _floatValues.Add(floatValue);
                    // The closure captures this index, so each subscription always writes its own
                    // slot. ToggleLevers, for example, keeps writing bool slot 1.
                    var floatIndex = _floatValues.Count - 1;
                    // Seeds the slot with the local value held at registration time.
                    NetworkedFloatValues.Set(floatIndex, floatValue.Value);
                    floatValue.Subscribe(value =>
                    {
                        // Writing only on a difference means that when the render callback copies
                        // a networked value into the reference, any resulting notification finds
                        // the slot already equal and writes nothing back. Approximately treats 1.0
                        // and 1.0000001 as equal, so that change is not sent.
                        if (!Mathf.Approximately(value, NetworkedFloatValues[floatIndex]))
                        {
                            NetworkedFloatValues.Set(floatIndex, value);
                        }
                    });
                    break;
                case ValueReference<int> intValue:
                    _intValues.Add(intValue);
                    var intIndex = _intValues.Count - 1;
                    NetworkedIntValues.Set(intIndex, intValue.Value);
                    intValue.Subscribe(value =>
                    {
                        // Ints and bools compare exactly, unlike the float case.
                        if (value != NetworkedIntValues[intIndex])
                        {
                            NetworkedIntValues.Set(intIndex, value);
                        }
                    });
                    break;
                case ValueReference<bool> boolValue:
                    _boolValues.Add(boolValue);
                    var boolIndex = _boolValues.Count - 1;
                    NetworkedBoolValues.Set(boolIndex, boolValue.Value);
                    boolValue.Subscribe(value =>
                    {
                        if (value != NetworkedBoolValues[boolIndex])
                        {
                            NetworkedBoolValues.Set(boolIndex, value);
                        }
                    });
                    break;
            }
            
            
        }

        /// <summary>
        /// Fires when any float slot changes, so it walks every registered float and calls Set on
        /// each, even unchanged ones. Only slots that differ are logged.
        /// </summary>
        private void OnNetworkedFloatValuesChangedRender()
        {
            for (int i = 0; i < _floatValues.Count; i++)
            {
                var networkedValue = NetworkedFloatValues[i];
                var localValue = _floatValues[i];

                // The log runs before Set, so LogDelta still sees the old local value as
                // valueRef.Value.
                if (!Mathf.Approximately(networkedValue, localValue.Value))
                {
                    LogDelta(localValue, networkedValue);
                }
                localValue.Set(networkedValue);
            }
        }

        private void OnNetworkedIntValuesChangedRender()
        {
            for (int i = 0; i < _intValues.Count; i++)
            {
                var networkedValue = NetworkedIntValues[i];
                var localValue = _intValues[i];

                if (networkedValue != localValue.Value)
                {
                    LogDelta(localValue, networkedValue);
                }
                localValue.Set(networkedValue);
            }
        }

        private void OnNetworkedBoolValuesChangedRender()
        {
            for (int i = 0; i < _boolValues.Count; i++)
            {
                var networkedValue = NetworkedBoolValues[i];
                var localValue = _boolValues[i];

                if (networkedValue != localValue.Value)
                {
                    LogDelta(localValue, networkedValue);
                }
                localValue.Set(networkedValue);
            }
        }
        
        /// <summary>
        /// Finds the key by a linear search that compares references. First throws
        /// InvalidOperationException when no entry matches.
        /// </summary>
        private void LogDelta<T>(ValueReference<T> valueRef, T networkedValue)
        {
            var kvp = _allValues.First(kvp => kvp.Value == valueRef);
            Debug.Log($"{kvp.Key} changed from {valueRef.Value} to {networkedValue}");
        }

        /// <summary>
        /// Returns null when the key was never registered or the stored reference is not a T,
        /// because as yields null on a mismatch. For example,
        /// GetGameValue&lt;ValueReference&lt;int&gt;&gt;(SharedGameValue.ToggleLevers) returns
        /// null, since that entry is a ValueReference&lt;bool&gt;.
        /// </summary>
        public T GetGameValue<T>(SharedGameValue gameValue) where T : ValueReference
        {
            if (_allValues.TryGetValue(gameValue, out var value))
            {
                return value as T;
            }

            return default;
        }
    }
}
