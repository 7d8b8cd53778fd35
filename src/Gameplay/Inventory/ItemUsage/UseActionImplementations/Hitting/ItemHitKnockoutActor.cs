/*
 * Knocks out actors hit by an item at the default priority 0. It accepts only Alive actors other
 * than the holder, requests a KnockedOut state on the struck actor's LifeStatus, and shakes the
 * camera only for a holder with input authority.
 */
using System;
using Fusion;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.CharacterController.PlayerCamera;
using Bralezo.Scripts.Gameplay.Health;
using Bralezo.Scripts.Gameplay.Inventory.ItemUsage.UseActionImplementations.Hitting.Base;
using UnityEngine;
using UnityEngine.Serialization;

namespace Bralezo.Scripts.Gameplay.Inventory.ItemUsage.UseActionImplementations.Hitting
{
    [RequireComponent(typeof(Item))]
    public class ItemHitKnockoutActor : MonoBehaviour, IItemHitReactor
    {
        [FormerlySerializedAs("_spawnBloodOnKnockoud")]
        [SerializeField] private bool _spawnBloodOnKnockout = false;
        private Item _item;

        public bool SpawnBloodOnKnockout => _spawnBloodOnKnockout;

        private void Awake()
        {
            _item = GetComponent<Item>();
        }

        /// <summary>
        /// Explicit interface implementation, so CanBeHit can only be reached through
        /// IItemHitReactor, which is how ItemUseHit calls it.
        /// </summary>
        bool IItemHitReactor.CanBeHit(ItemUseHitData data)
        {
            var actorController = data.HitObject.GetComponentInParent<ActorController>();
            
            if (actorController == null || actorController.LifeStatus == null) return false;

            if (actorController.Inventory != null && actorController.Inventory == _item.CurrentItemHolder)
            {
                return false;
            }

            if (actorController.LifeStatus.LifeState != LifeState.Alive)
                return false;

            if (_item.CurrentItemHolder == null) return false;
            
            return true;
        }

        public void HitSomething(ItemUseHitData data)
        {
            var lifeStatus = data.HitObject.GetComponentInParent<ActorController>().LifeStatus;
            // Unlike the kill reactor, no blood multiplier is passed, and SpawnBloodOnKnockout is
            // not read in this class.
            lifeStatus.RequestLifeStateChange(_item.Object, LifeState.KnockedOut, data.HitData);
            
            // We can return here because the below uses local player specific stuff
            if (_item.CurrentItemHolder == null || !_item.CurrentItemHolder.HasInputAuthority) return;
            new PlayerCameraShakeEvent(PlayerCameraShakePreset.Knockout).Publish();
        }
    }
}
