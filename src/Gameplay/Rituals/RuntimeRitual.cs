using System;
using System.Collections.Generic;
using Fusion;
using Bralezo.Scripts.Gameplay.Analytics;
using Bralezo.Scripts.Systems;
using Bralezo.Scripts.Utils;

namespace Bralezo.Scripts.Gameplay.Rituals
{
    /// <summary>
    /// The item lists are fixed-capacity networked lists, so a ritual can carry no more than
    /// MaxRitualItems entries of each kind.
    /// </summary>
    public struct RuntimeRitualNetworkData : INetworkStruct
    {
        public const int MaxRitualItems = 10;
        [Networked, Capacity(MaxRitualItems)] public NetworkLinkedList<NetworkedRitualItem> CurrentRitualItems => default;
        [Networked, Capacity(MaxRitualItems)] public NetworkLinkedList<NetworkedRitualItem> RequiredRitualItems => default;

        public int RitualNumber;
        public ushort RitualId;
        public ushort RewardId;
        public ushort WrathId;
        public Gods IncursWrathFrom;
        public int MoneyRequired;
        public int MoneySupplied;

        /// <summary>
        /// Replaces the whole list rather than merging; adding past the capacity follows Fusion's
        /// NetworkLinkedList rules.
        /// </summary>
        public void SetCurrentRitualItems(List<NetworkedRitualItem> ritualItems)
        {
            CurrentRitualItems.Clear();
            foreach(NetworkedRitualItem item in ritualItems) 
                CurrentRitualItems.Add(item);
        }

        public void SetRequiredRitualItems(List<NetworkedRitualItem> ritualItems)
        {
            RequiredRitualItems.Clear();
            foreach(NetworkedRitualItem item in ritualItems) 
                RequiredRitualItems.Add(item);
        }

        /// <summary>
        /// Invalid uses InvalidResourceId for every resource reference and zero for the ritual
        /// number and money.
        /// </summary>
        public static RuntimeRitualNetworkData Invalid => new RuntimeRitualNetworkData
        {
            RitualNumber = 0,
            RitualId = ResourceBank.InvalidResourceId,
            RewardId = ResourceBank.InvalidResourceId,
            WrathId = ResourceBank.InvalidResourceId,
            IncursWrathFrom = Gods.None,
            MoneyRequired = 0,
            MoneySupplied = 0
        };
    }
    
    
    /// <summary>
    /// Local, non-networked view of a ritual. RitualSequence treats null lists and an empty
    /// requirement list as not ready.
    /// </summary>
    [Serializable]
    public class RuntimeRitual
    {
        public int RitualNumber;
        
        /// <summary>
        /// The ritual being undertaken
        /// </summary>
        public RitualConfiguration Ritual;
        
        /// <summary>
        /// The reward on completion
        /// </summary>
        public RitualRewardConfiguration Reward;
        
        /// <summary>
        /// The wrath incurred on failure
        /// </summary>
        public RitualRewardConfiguration Wrath;
        
        /// <summary>
        /// The god that will issue the wrath
        /// </summary>
        public Gods IncursWrathFrom;
        
        /// <summary>
        /// The computed requirements (including rolled variances)
        /// </summary>
        public List<RitualItem> ComputedRequirements { get; set; } = new();

        /// <summary>
        /// The list of ingredients currently in the ritual
        /// </summary>
        public List<RitualItem> CurrentIngredients { get; set; } = new();

        /// <summary>
        /// The money required by the ritual
        /// </summary>
        public int MoneyRequired;
        
        /// <summary>
        /// The money currently supplied to the ritual
        /// </summary>
        public int MoneySupplied;
        
        /// <summary>
        /// Valid requirements for the ritual
        /// </summary>
        public List<RitualItem> GetRequirements()
        {
            // Returns the live list, so callers that modify it change the ritual's requirements.
            return ComputedRequirements;
        }
        
        /// <summary>
        /// The analytics data for logging ritual completion
        /// </summary>
        public RitualAnalyticsData AnalyticsData { get; set; } = new RitualAnalyticsData();
    }
}
