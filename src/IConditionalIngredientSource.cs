/*
 * Describes a converter by its required inputs, produced item type, amount per activation and
 * activation cap. IsValidInput checks an item array, and CreateOutput builds the result given a
 * NetworkRunner.
 */
using System.Collections.Generic;
using Fusion;
using Bralezo.Scripts.Gameplay.Inventory;
using UnityEngine;

namespace Bralezo.Scripts {
    // This source consumes input items (INPUT) and conditionally generates output OUTPUT
    public interface IConditionalIngredientSource {
        public IReadOnlyList<ItemAmount> RequiredInputs { get; }

        public ItemData ProducedItemType { get; }

        public int AmountProducedPerActivation { get; }

        public int MaxActivations { get; }

        public bool IsValidInput(Item[] inputItems);

        /// <summary>
        /// Omitted position and rotation fall back to default values, which for Quaternion is all
        /// zeros rather than identity.
        /// </summary>
        public Item CreateOutput(Item[] inputItems, NetworkRunner runner, Vector3 position = default, Quaternion rotation = default);
    }
}
