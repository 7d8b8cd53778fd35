/*
 * Keeps per-ingredient statistics keyed by ItemData and creates an IngredientData entry the first
 * time an item is looked up. Refresh pulls current counts from the ingredient sources, stamps each
 * ritual ingredient with the ritual number at which it first appeared and recomputes its novelty.
 * RegisterUse records when and how often an ingredient was used. Only Refresh recomputes
 * NoveltyFactor, so a use shows up in novelty after the next Refresh.
 */
using System.Collections.Generic;
using System.Linq;
using Bralezo.Scripts.Gameplay.Inventory;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Rituals
{
    public class IngredientRegistry
    {
        private readonly Dictionary<ItemData, IngredientData> _ingredients =
            new Dictionary<ItemData, IngredientData>();

        public void Refresh(int currentRitualNumber)
        {
            var maxIngredients = GameManager.IngredientSources.GetMaxIngredients(0.5f);

            foreach (var kvp in maxIngredients)
            {
                ItemData itemData = kvp.Key;
                int availableItems = kvp.Value;
                // Items that are not ritual ingredients get no registry entry from Refresh.
                if (itemData.IsRitualIngredient == false)
                {
                    continue;
                }

                var ingredient = GetIngredient(itemData);

                // Only the first Refresh that sees the item sets this, so later refreshes keep the
                // earliest ritual number.
                if (ingredient.FirstPossibleRitualNumber == IngredientData.IngredientNotPossible)
                {
                    ingredient.FirstPossibleRitualNumber = currentRitualNumber;
                }

                ingredient.ItemsAvailable = availableItems;
                ingredient.UpdateProbability();
            }
        }

        /// <summary>
        /// Creates the entry if the item was never seen, so a use can be recorded before any
        /// Refresh.
        /// </summary>
        public void RegisterUse(ItemData itemData, int ritualNumber)
        {
            var data = GetIngredient(itemData);
            data.LastUsedRitualNumber = ritualNumber;
            data.TimesUsed++;
        }

        /// <summary>
        /// Never returns null: a missing entry is created and stored, so each lookup of an unseen
        /// item adds to the dictionary.
        /// </summary>
        public IngredientData GetIngredient(ItemData itemData)
        {
            if (!_ingredients.TryGetValue(itemData, out var data))
            {
                data = new IngredientData(itemData);
                _ingredients[itemData] = data;
            }

            return data;
        }
    }

    public class IngredientData
    {
        public ItemData ItemData { get; }
        public int IngredientLevel => ItemData.IngredientLevel;
        
        public int ItemsAvailable { get; set; }
        /// <summary>
        /// False until a Refresh records a ritual number for this item.
        /// </summary>
        public bool IsPossibleToUse => FirstPossibleRitualNumber >= 0;

        public int LastUsedRitualNumber { get; set; }
        public int TimesUsed { get; set; }
        public float NoveltyFactor { get; private set; } // set to be the same as ingredientLevel from start, can be useful to fluctuate it a bit over/under time without messing with the ItemData

        /// <summary>
        /// Used to favour newly added ingredients.
        /// </summary>
        public int FirstPossibleRitualNumber { get; set; } = IngredientNotPossible;
        
        public const int NoveltyNewItem = 1;
        public const int IngredientNotPossible = -1;
        
        public IngredientData(ItemData itemData)
        {
            this.ItemData = itemData;
            this.NoveltyFactor = itemData.IngredientLevel;
        }

        /// <summary>
        /// NoveltyFactor drops by one per recorded use and is clamped at zero.
        /// </summary>
        public void UpdateProbability()
        {
            // Example: IngredientLevel 3 with TimesUsed 2 gives 1, and TimesUsed 5 gives 0.
            this.NoveltyFactor = Mathf.Max(this.ItemData.IngredientLevel - TimesUsed, 0);
        }
    }
}
