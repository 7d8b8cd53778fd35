/*
 * Turns a batch of money items into one new money item as a conditional ingredient source.
 * IsValidInput checks that enough inputs are money and, optionally, that they all have the same
 * remaining charges. CreateOutput spawns the money prefab through the network runner, with its
 * charges set to the sum of the inputs' remaining charges. Both rely on GetMoneyItems, which
 * filters inputs by item data and keeps only those that carry a MoneyThrowItemAction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bralezo.Scripts.Gameplay.Inventory;
using Bralezo.Scripts.Gameplay.Inventory.ItemUsage.UseActionImplementations.MoneyThrow;
using UnityEngine;

namespace Bralezo.Scripts
{
    public class MoneyTransformerConditionalIngredientSource : MonoBehaviour, IConditionalIngredientSource
    {
        [SerializeField] private ItemData _moneyItemData;
        [SerializeField] private int _requiredAmount;
        [SerializeField] private bool _allItemsNeedSameChargeAmount;
        [SerializeField] private int _maxActivations;
        
        /// <summary>
        /// A new list is built on every read, holding one entry that asks for _requiredAmount money
        /// items.
        /// </summary>
        public IReadOnlyList<ItemAmount> RequiredInputs => new List<ItemAmount>
        {
            new(_moneyItemData, _requiredAmount)
        };

        public ItemData ProducedItemType => _moneyItemData;

        public int AmountProducedPerActivation => 1;
        public int MaxActivations => _maxActivations;

        public Item CreateOutput(Item[] inputItems, Fusion.NetworkRunner runner, Vector3 position = default,
            Quaternion rotation = default)
        {
            // Charges are summed before spawning; for example, inputs with 3, 3 and 4 charges
            // yield one item with 10.
            var amountOfCharges = GetMoneyItems(inputItems).Sum(m => m.RemainingCharges);
            
            return runner.Spawn(_moneyItemData.ItemPrefab, position, rotation, onBeforeSpawned:
                (_, networkObject) =>
                {
                    // Set in onBeforeSpawned so the charge count is in place before the spawned
                    // object's Spawned callbacks run.
                    networkObject.GetComponent<MoneyThrowItemAction>().SetMaxCharges(amountOfCharges);
                })
                .GetComponent<Item>();
        }

        public bool IsValidInput(Item[] inputItems)
        {
            var moneyItemComponents = GetMoneyItems(inputItems);
            if(moneyItemComponents.Count < _requiredAmount) return false;

            if (_allItemsNeedSameChargeAmount)
            {
                // Compares every item with the first one; for example, charges of 2, 2 and 3 fail
                // the check.
                var chargeAmount = moneyItemComponents[0].RemainingCharges;
                if(moneyItemComponents.Any(m => m.RemainingCharges != chargeAmount)) return false;
            }

            return true;
        }

        private List<MoneyThrowItemAction> GetMoneyItems(Item[] inputItems)
        {
            var items = inputItems.Where(item => item.Data == _moneyItemData).ToArray();
            var moneyItemComponents = new List<MoneyThrowItemAction>();

            foreach (var moneyItem in items)
            {
                // Money items without the action are logged and left out, so they count toward
                // neither validity nor charges.
                if (!moneyItem.TryGetComponent(out MoneyThrowItemAction itemAction))
                {
                    Debug.LogError($"Item {moneyItem.name} is considered money but doesn't have a MoneyThrowItemAction component");
                    continue;
                }

                moneyItemComponents.Add(itemAction);
            }

            return moneyItemComponents;
        }
    }
}
