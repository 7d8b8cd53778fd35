using System;
using Bralezo.Scripts.Gameplay.Inventory;
using Opsive.UltimateCharacterController.Character.Abilities.Items;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.UCC.Abilities
{
    /// <summary>
    /// Item ability held down to charge: a short press drops the held item, a longer hold throws it
    /// forward with a force that grows over the max hold time.
    /// </summary>
    [Obsolete]
    [Serializable]
    public class DropOrThrow : ItemAbility
    {
        [SerializeField] private float _minThrowHoldTime = 0.1f;
        [SerializeField] private float _maxHoldTime = 2f;
        [SerializeField] private float _maxThrowImpulse = 10f;

        private ActorInventory _inventory;
        private float _startTime;

        public bool IsThrowing => IsActive && Time.time - _startTime >= _minThrowHoldTime;

        public override void Awake()
        {
            base.Awake();

            _inventory = m_GameObject.GetComponentInChildren<ActorInventory>();
        }

        public override bool CanStartAbility()
        {
            return base.CanStartAbility() && _inventory != null && _inventory.IsHoldingItem;
        }

        public float GetCurrentThrowForceNormalized()
        {
            return IsActive ? Mathf.Clamp01((Time.time - _startTime) / _maxHoldTime) : 0f;
        }

        protected override void AbilityStarted()
        {
            _startTime = Time.time;
            base.AbilityStarted();
        }

        protected override void AbilityStopped(bool force)
        {
            // Measured from the start time, since the ability no longer counts as active here.
            float holdTime = Time.time - _startTime;
            bool isThrow = holdTime >= _minThrowHoldTime;
            float throwForce = Mathf.Clamp01(holdTime / _maxHoldTime);
            base.AbilityStopped(force);

            Item item = _inventory != null ? _inventory.HeldItem : null;
            if (item == null)
            {
                return;
            }

            _inventory.RequestDropItem();
            if (isThrow && !item.IsHeld)
            {
                item.RigidBody.AddForce(m_GameObject.transform.forward * (throwForce * _maxThrowImpulse), ForceMode.Impulse);
            }
        }
    }
}
