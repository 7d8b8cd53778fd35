/*
 * Finishes off actors hit by an item: it requests a Dead life state on the struck actor and shakes
 * the local holder's camera. At priority 1 it is consulted before default-priority reactors. By
 * default it only accepts targets that are already knocked out, and never the holder itself or
 * dead actors. ItemHitKillDropData is a serializable drop table that halves each requested item's
 * drop weight every time RegisterDrop logs that item.
 */
using System;
using System.Linq;
using Fusion;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.CharacterController.PlayerCamera;
using Bralezo.Scripts.Gameplay.Health;
using Bralezo.Scripts.Gameplay.Inventory.ItemUsage.UseActionImplementations.Hitting.Base;
using Bralezo.Scripts.Utils.Extensions;
using UnityEngine;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

namespace Bralezo.Scripts.Gameplay.Inventory.ItemUsage.UseActionImplementations.Hitting
{
    public class ItemHitKillActor : MonoBehaviour, IItemHitReactor
    {
        /// <summary>
        /// When true only KnockedOut actors are accepted; when false Alive ones are too, and this
        /// reactor then takes them ahead of a lower-priority knockout reactor.
        /// </summary>
        [SerializeField] private bool _requireKnockoutFirst = true;
        [SerializeField] private float _bloodSpawnMultiplier = 1f;
        [SerializeField] private ItemHitKillDropData[] _itemDrops;
        private Item _item;

        public ItemHitKillDropData[] ItemDrops => _itemDrops;

        int IItemHitReactor.HitReactionPritority => 1;

        private void Awake()
        {
            _item = GetComponent<Item>();
        }

        public bool CanBeHit(ItemUseHitData data)
        {
            var actorController = data.HitObject.GetComponentInParent<ActorController>();
            
            if (actorController == null || actorController.LifeStatus == null) return false;

            // Prevents the holder from hitting itself when the ray lands on its own body.
            if (actorController.Inventory != null && actorController.Inventory == _item.CurrentItemHolder)
            {
                return false;
            }

            var lifeStatus = actorController.LifeStatus;
            if (lifeStatus.LifeState == LifeState.Dead)
                return false;

            if (lifeStatus.LifeState != LifeState.KnockedOut && _requireKnockoutFirst)
                return false;

            if (_item.CurrentItemHolder == null) return false;
            
            return true;
        }

        public void HitSomething(ItemUseHitData data)
        {
            // No null check: relies on CanBeHit having found an ActorController with a LifeStatus
            // for the same data.
            var lifeStatus = data.HitObject.GetComponentInParent<ActorController>().LifeStatus;
            // The item's network object is passed as the source, along with the hit point, normal
            // and _bloodSpawnMultiplier.
            lifeStatus.RequestLifeStateChange(_item.Object, LifeState.Dead, data.HitData, _bloodSpawnMultiplier);
            
            // We can return here because the below uses local player specific stuff
            if (_item.CurrentItemHolder == null || !_item.CurrentItemHolder.HasInputAuthority) return;
            new PlayerCameraShakeEvent(PlayerCameraShakePreset.Kill).Publish();
        }
    }

    [Serializable]
    public class ItemHitKillDropData
    {
        private const float InitialProbability = 1000f;
        private const float ItemDropProbabilityMultiplier = 0.5f;
        [FormerlySerializedAs("_potentialRequestableDropItems")]
        [SerializeField] private ItemData[] _requestedDropItems;
        [SerializeField, Min(1)] private int _dropAmount = 1;

        public ItemData[] RequestedDropItems => _requestedDropItems;
        public int DropAmount => _dropAmount;

        /// <summary>
        /// Per-item drop counts, parallel to _requestedDropItems; empty until the first
        /// RegisterDrop sizes it.
        /// </summary>
        private int[] TimesDropped { get; set; } = Array.Empty<int>();

        public float GetDropProbability(ItemData itemData)
        {
            int index = Array.IndexOf(_requestedDropItems, itemData);
            if (index < 0 || index >= TimesDropped.Length)
            {
                return InitialProbability;
            }

            int timesDropped = TimesDropped[index];
            // Halves per logged drop: 0 drops gives 1000 and 3 drops gives 1000 × 0.125 = 125;
            // items not in the list, or any item before the first log, return 1000.
            float probability = InitialProbability * Mathf.Pow(ItemDropProbabilityMultiplier, timesDropped);
            // The floor keeps a heavily dropped item at a small non-zero weight.
            return Mathf.Max(0.0001f, probability);
        }

        public void RegisterDrop(ItemData itemData)
        {
            // Recreates the log, and so zeroes it, whenever its length no longer matches the item
            // list, for example on first use.
            if (TimesDropped.Length != _requestedDropItems.Length)
            {
                InitializeDropLog();
            }

            int index = Array.IndexOf(_requestedDropItems, itemData);
            if (index < 0 || index >= TimesDropped.Length)
            {
                return;
            }
            
            TimesDropped[index]++;

            // add capacity to highest probability at a time if all are dropped multiple times
            int minAmount = TimesDropped.Min();
            // Once every item has been dropped at least 11 times, the minimum is subtracted from
            // all, e.g. [11, 14] becomes [0, 3]; the relative weights stay the same because only
            // the differences matter.
            if (minAmount > 10)
            {
                for (int i = 0; i < TimesDropped.Length; i++)
                {
                    TimesDropped[i] -= minAmount;
                }
            }
        }

        private void InitializeDropLog()
        {
            TimesDropped = new int[_requestedDropItems.Length];
        }
    }
}
