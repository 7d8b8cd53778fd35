/*
 * On the state-authority peer, the actor's death spawns the drops requested by the killer's
 * ItemHitKillActor. Those drops are capped by a per-death budget built from this component's item
 * list plus conditional tables evaluated against the dead actor. Each drop entry draws up to
 * DropAmount items by weighted random among requested items with budget left. Each draw decrements
 * the budget, and a warning is logged when the budget runs out early. Conditional tables are
 * polymorphic: subclasses choose their true or false table from NPC flags, a trait category or the
 * ritual number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fusion;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.Gameplay.Characters;
using Bralezo.Scripts.Gameplay.Characters.Traits;
using Bralezo.Scripts.Gameplay.Inventory;
using Bralezo.Scripts.Gameplay.Inventory.ItemUsage.UseActionImplementations.Hitting;
using Bralezo.Scripts.Utils;
using Bralezo.Scripts.Utils.Configuration;
using Bralezo.Scripts.Utils.Extensions;
using UnityEngine;
using UnityEngine.Serialization;

namespace Bralezo.Scripts.Gameplay.Health.ItemDropping
{
    [RequireComponent(typeof(ActorLifeStatus))]
    public class ActorLifeStatusDropItemSpawner : NetworkBehaviour
    {
        /// <summary>
        /// Keeps inspector data that was saved under the previous field name.
        /// </summary>
        [FormerlySerializedAs("_potentialDropItems")]
        [SerializeField]
        private ItemAmount[] _availableDropItems;

        /// <summary>
        /// SerializeReference lets the array hold instances of the different ConditionalDropTable
        /// subclasses.
        /// </summary>
        [SerializeReference]
        private ConditionalDropTable[] _conditionalDropTables = new ConditionalDropTable[0];
        
        [SerializeField]
        private Transform _spawnPosition;
        
        [SerializeField, Min(0)]
        private float _spawnRadius = 0.2f;

        private ActorLifeStatus _lifeStatus;

        private void Awake()
        {
            _lifeStatus = GetComponent<ActorLifeStatus>();
            _lifeStatus.LifeStateChangedLocal += LifeStatus_LifeStateChangedLocal;
        }

        private void OnDestroy()
        {
            _lifeStatus.LifeStateChangedLocal -= LifeStatus_LifeStateChangedLocal;
        }

        private void LifeStatus_LifeStateChangedLocal(LifeStateChangedData args)
        {
            // Only death drops items; a knockout does not.
            if (!HasStateAuthority || args.LifeState != LifeState.Dead)
            {
                return;
            }

            // The lookup result is ignored; a missing requester is handled by the null check in
            // SpawnRequestedDrops.
            Runner.TryFindObject(args.RequesterId, out NetworkObject requester);
            SpawnRequestedDrops(requester);
        }

        private void SpawnRequestedDrops(NetworkObject requester)
        {
            if (requester == null)
            {
                return;
            }

            ItemHitKillActor killActor = requester.GetComponentInParent<ItemHitKillActor>();

            if (killActor == null || killActor.ItemDrops.IsNullOrEmpty())
            {
                return;
            }

            // Allows drop tables for each NPC instance.
            Dictionary<ItemData, int> remainingDrops = GetRemainingDrops(_lifeStatus.Actor);

            if (remainingDrops.Count <= 0)
            {
                return;
            }

            Vector3 spawnOrigin = GetSpawnOrigin();

            // Entries are processed in the killer's list order, which decides who gets first claim
            // on the budget.
            foreach (ItemHitKillDropData dropData in killActor.ItemDrops)
            {
                SpawnFromDropData(
                    killActor,
                    dropData,
                    remainingDrops,
                    spawnOrigin);
            }
        }

        private Vector3 GetSpawnOrigin()
        {
            return _spawnPosition != null ? _spawnPosition.position : transform.position;
        }

        private void SpawnFromDropData(
            ItemHitKillActor killActor,
            ItemHitKillDropData dropData,
            Dictionary<ItemData, int> remainingDrops,
            Vector3 origin)
        {
            if (!IsValidDropData(dropData))
            {
                return;
            }

            int droppedAmount = 0;

            // The droppable list is recomputed on every iteration because the previous pick may
            // have exhausted an item.
            for (int dropIndex = 0; dropIndex < dropData.DropAmount; dropIndex++)
            {
                List<ItemData> droppableItems = GetDroppableItems(dropData, remainingDrops);

                if (droppableItems.Count == 0)
                {
                    break;
                }

                // Each candidate's weight comes from dropData.GetDropProbability.
                ItemData selectedItem = droppableItems.GetWeightedRandom(dropData.GetDropProbability);

                // Register the drop; after this line, the drop count will decrease, so order of operations matter.
                dropData.RegisterDrop(selectedItem);
                // The spent item stays in the dictionary at zero, and GetDroppableItems filters it
                // out on the next pass.
                remainingDrops[selectedItem]--;

                droppedAmount++;
                SpawnItem(selectedItem, origin);
            }

            // Example: DropAmount 3 whose only requested item has a budget of 2 spawns two, breaks
            // on the empty list and logs this warning.
            if (droppedAmount < dropData.DropAmount)
            {
                Debug.LogWarning(
                    $"'{killActor.name}' requested {dropData.DropAmount} drops from '{name}' for one drop entry, " +
                    $"but only {droppedAmount} could be spawned due to available drop limits.",
                    this
                );
            }
        }

        private bool IsValidDropData(ItemHitKillDropData dropData)
        {
            return dropData != null
                && !dropData.RequestedDropItems.IsNullOrEmpty()
                && dropData.DropAmount > 0;
        }

        private List<ItemData> GetDroppableItems(
            ItemHitKillDropData dropData,
            Dictionary<ItemData, int> remainingDrops)
        {
            // Null items and items without a prefab are dropped, and Distinct keeps an item listed
            // twice from being weighted twice in the draw.
            return dropData.RequestedDropItems
                .Where(item => item != null && item.ItemPrefab != null)
                .Distinct()
                .Where(item => remainingDrops.TryGetValue(item, out int remaining) && remaining > 0)
                .ToList();
        }

        private void SpawnItem(ItemData itemData, Vector3 origin)
        {
            // The drop is scattered on the XZ plane within _spawnRadius; a radius of 0 stacks
            // every drop at the origin.
            Vector2 randomCircle = UnityEngine.Random.insideUnitCircle * _spawnRadius;
            Vector3 spawnPosition = origin + new Vector3(randomCircle.x, 0f, randomCircle.y);

            // No player is given input authority over the spawned item.
            Runner.Spawn(
                itemData.ItemPrefab,
                spawnPosition,
                Quaternion.identity,
                inputAuthority: null);
        }

        private Dictionary<ItemData, int> GetRemainingDrops(ActorController killedActor)
        {
            Dictionary<ItemData, int> remainingDrops = new();
            
            AddDropsToRemainingDrops(_availableDropItems, remainingDrops);

            // Conditional tables add on top of the base list rather than replacing it.
            if (!_conditionalDropTables.IsNullOrEmpty())
            {
                foreach (var conditionalDrop in _conditionalDropTables)
                {
                    if (conditionalDrop != null)
                    {
                        var itemDrops = conditionalDrop.GetDrops(killedActor);
                        AddDropsToRemainingDrops(itemDrops, remainingDrops);
                    }
                }
            }
            
            return remainingDrops;
        }

        private void AddDropsToRemainingDrops(ItemAmount[] dropItems, Dictionary<ItemData, int> remainingDrops)
        {
            if (dropItems.IsNullOrEmpty())
            {
                return;
            }
            
            foreach (ItemAmount itemAmount in dropItems)
            {
                if (itemAmount == null || itemAmount.Amount <= 0)
                {
                    continue;
                }

                // Every distinct item in an entry receives the full Amount, and totals add up
                // across entries. Example: Items {A, B} with Amount 2 gives A:2 and B:2. A further
                // entry giving A 1 makes A:3.
                foreach (ItemData itemData in itemAmount.Items.Distinct())
                {
                    if (itemData == null || itemData.ItemPrefab == null)
                    {
                        continue;
                    }

                    if (remainingDrops.TryGetValue(itemData, out int currentAmount))
                    {
                        remainingDrops[itemData] = currentAmount + itemAmount.Amount;
                    }
                    else
                    {
                        remainingDrops.Add(itemData, itemAmount.Amount);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Ensures that the drop behaviour in each derived HAS TO have a [Serializable]
    /// Otherwise the drop chances doesn't work,
    /// even though you can see these listed in the Inspector.
    /// </summary>
    [System.Serializable]
    public abstract class ConditionalDropTable
    {
        [SerializeField]
        private ItemAmount[] _dropTableWhenTrue;
        [SerializeField]
        private ItemAmount[] _dropTableWhenFalse;

        /// <summary>
        /// Determines whether the killed actor uses the drop table for true or for false.
        /// </summary>
        protected abstract bool CanDrop(ActorController killedActor);

        /// <summary>
        /// The table is chosen purely by CanDrop: the false table whenever the condition fails,
        /// otherwise the true table.
        /// </summary>
        public ItemAmount[] GetDrops(ActorController killedActor)
        {
            if (!CanDrop(killedActor))
            {
                return _dropTableWhenFalse;
            }

            return _dropTableWhenTrue;
        }
    }

    [System.Serializable]
    public class NpcFlagConditionalDropTable : ConditionalDropTable
    {
        [SerializeField]
        private NpcBehaviourFlags _requiredFlags;

        protected override bool CanDrop(ActorController killedActor)
        {
            // Any actor that is not an NpcActor uses the false table.
            if (killedActor is not Bralezo.Scripts.CharacterController.NPC.NpcActor npcActor)
            {
                return false;
            }
            
            // Enum.HasFlag requires every bit of _requiredFlags to be set, and a zero flag value
            // always passes.
            return npcActor.BehaviourFlags.Value.HasFlag(_requiredFlags);
        }
    }

    [System.Serializable]
    public class NpcTraitCategoryConditionalDropTable : ConditionalDropTable
    {
        [SerializeField]
        private NpcTraitCategory _requiredTraitCategory;

        protected override bool CanDrop(ActorController killedActor)
        {
            if (killedActor is not Bralezo.Scripts.CharacterController.NPC.NpcActor npcActor)
            {
                return false;
            }

            // Only the presence of a trait in the category matters; the trait itself is discarded.
            return npcActor.CustomerData.TryGetTrait(_requiredTraitCategory, out NpcTrait _);
        }
    }

    [System.Serializable]
    public class RitualNumberConditionalDropTable : ConditionalDropTable
    {
        [SerializeField]
        private int _minimumRitualNumber;

        protected override bool CanDrop(ActorController killedActor)
        {
            // The killed actor is not inspected; every kill compares the current ritual number
            // against the minimum.
            return GameManager.Ritual.CurrentRitualNumber >= _minimumRitualNumber;
        }
    }
}
