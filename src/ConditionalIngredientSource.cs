/*
 * Describes a recipe as a scene component and lets its inputs be checked. It registers itself as a
 * transformer with GameManager.IngredientSources in Start and unregisters in OnDestroy. Both steps
 * are skipped when no GameManager instance exists. IsValidInput tallies the offered items by their
 * data and then checks every requirement against that one tally. A requirement that lists several
 * item types is met by any mix of them. CreateOutput spawns the produced item's prefab through the
 * Fusion runner.
 */
using System.Collections.Generic;
using Fusion;
using Bralezo.Scripts.Gameplay;
using Bralezo.Scripts.Gameplay.Inventory;
using Bralezo.Scripts.Utils;
using UnityEngine;

namespace Bralezo.Scripts
{
    /// <summary>
    /// A recipe: provides <see cref="producedItemType"/> when a set of
    /// requirements is satisfied.
    /// </summary>
    public class ConditionalIngredientSource : MonoBehaviour, IConditionalIngredientSource
    {
        [SerializeField] [Tooltip("All item types this recipe needs to activate. E.g. {arm:1, leg:1} for '1 arm + 1 leg'")]
        private ItemAmount[] requiredInputs;

        [SerializeField] [Tooltip("The item this recipe produces")]
        private ItemData producedItemType;

        [SerializeField] [Min(1)]
        [Tooltip("How many of the produced item are created per activation. E.g. 3 for '→ 3 eyeballs'")]
        private int amountProducedPerActivation = 1;

        [SerializeField] [Tooltip("Hard cap on total activations this source can ever perform. 0 = unlimited.")]
        private int maxActivations = 0;

        // ─────────────────────────────────────────────────────────────────────
        //  IConditionalIngredientSource
        // ─────────────────────────────────────────────────────────────────────
        public IReadOnlyList<ItemAmount> RequiredInputs => requiredInputs;
        public ItemData ProducedItemType => producedItemType;
        public int AmountProducedPerActivation => amountProducedPerActivation;
        /// <summary>
        /// The registry's estimate treats any value of zero or below as no cap.
        /// </summary>
        public int MaxActivations => maxActivations;

        private void Start()
        {
            // Without a GameManager the source is never registered, and OnDestroy uses the same
            // guard so it never tries to remove itself.
            if (GameManager.Instance != null)
            {
                GameManager.IngredientSources.TransformerAdded(this);
            }
        }

        private void OnDestroy()
        {
            if (GameManager.Instance != null)
            {
                GameManager.IngredientSources.TransformerRemoved(this);
            }
        }

        public bool IsValidInput(Item[] inputItems)
        {
            // A recipe with no requirements accepts anything, even a null or empty input array.
            if (!HasInputRequirements())
                return true;

            if (inputItems == null || inputItems.Length == 0)
                return false;

            // Example: inputs {arm, arm, leg} tally to arm:2 and leg:1, so the requirements arm:1
            // and leg:1 both pass.
            var availableItemCounts = CountAvailableInputItems(inputItems);
            return AreAllRequirementsSatisfied(availableItemCounts);
        }

        public Item CreateOutput(Item[] inputItems, NetworkRunner runner, Vector3 position = default, Quaternion rotation = default)
        {
            // Spawns one instance of the produced prefab at the given position and rotation, and
            // returns its Item component.
            return runner.Spawn(ProducedItemType.ItemPrefab, position, rotation).GetComponent<Item>();
        }

        private bool HasInputRequirements()
        {
            return requiredInputs != null && requiredInputs.Length > 0;
        }

        private Dictionary<ItemData, int> CountAvailableInputItems(Item[] inputItems)
        {
            var counts = new Dictionary<ItemData, int>();

            foreach (Item item in inputItems)
            {
                // Null slots and items without data are skipped rather than counted.
                if (item == null || item.Data == null) continue;

                if (counts.TryGetValue(item.Data, out int count))
                    counts[item.Data] = count + 1;
                else
                    counts[item.Data] = 1;
            }

            return counts;
        }

        private bool AreAllRequirementsSatisfied(Dictionary<ItemData, int> availableItemCounts)
        {
            foreach (ItemAmount requiredInput in requiredInputs)
            {
                // Null entries and entries with an amount of zero or less add no requirement.
                if (requiredInput == null || requiredInput.Amount <= 0) continue;

                int availableForRequirement = GetAvailableCountForRequirement(requiredInput, availableItemCounts);

                if (availableForRequirement < requiredInput.Amount)
                    return false;
            }

            return true;
        }

        private int GetAvailableCountForRequirement(ItemAmount requiredInput, Dictionary<ItemData, int> availableItemCounts)
        {
            int availableCount = 0;

            // Sums the tallies of every distinct listed type. With tallies arm:2 and leg:1, a list
            // of {arm, leg, arm} gives 3, because the HashSet keeps the repeated arm from being
            // counted twice.
            if (requiredInput.Items != null && requiredInput.Items.Count > 0)
            {
                var uniqueItems = new HashSet<ItemData>();

                foreach (ItemData item in requiredInput.Items)
                {
                    if (item == null) continue;
                    if (!uniqueItems.Add(item)) continue;

                    if (availableItemCounts.TryGetValue(item, out int count))
                        availableCount += count;
                }

                return availableCount;
            }

            if (requiredInput.ItemData == null)
                return 0;

            availableItemCounts.TryGetValue(requiredInput.ItemData, out availableCount);
            return availableCount;
        }
    }
}
