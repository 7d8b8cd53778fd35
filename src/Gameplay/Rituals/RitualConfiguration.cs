/*
 * Holds designer-set data for one ritual: its identifiers and name, a play-once flag, a fixed
 * wrath reward, whether a feasibility check applies, and a difficulty from 0 to 1 that weights
 * requirement generation toward later-chain ingredients. It also holds the list of required items
 * with their amounts.
 */
using System.Collections.Generic;
using Bralezo.Scripts.Systems;
using Bralezo.Scripts.Utils;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Rituals
{
    [CreateAssetMenu(menuName = "Bralezo/Gods and Rituals/Ritual Configuration")]
    public class RitualConfiguration : IdentifiableScriptableObject
    {
        public string ReadableId;
        public string RitualName;
        public bool PlayOnlyOnce;

        public RitualRewardConfiguration FixedWrath;

        [Tooltip("Set to false for guaranteed completion.")]
        public bool RequiresFeasibilityCheck = true;

        [Range(0f, 1f)]
        [Tooltip(
            "Controls how much of the ingredient pool flows through converters " +
            "when generating ritual requirements. " +
            "0.9 = mostly end-chain ingredients required (hard). " +
            "0.1 = mostly base ingredients required (easy).")]
        public float Difficulty = 0.5f;

        public List<ItemAmount> RequiredItems = new List<ItemAmount>();
    }
}
