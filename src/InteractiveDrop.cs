/*
 * Character ability that charges a throw force while active. Starting it tweens a value from 0 to
 * 1 over the hold time and maps it linearly between the minimum and maximum force, and the ability
 * stops itself when that tween completes. Stopping cancels the tween and, when an inventory with a
 * held item exists, scales the look direction of the character's look source by the charged force.
 */
using GodspearP.GTween;
using Bralezo.Scripts.Gameplay;
using Bralezo.Scripts.Gameplay.Inventory;
using Opsive.UltimateCharacterController.Character.Abilities;
using System;
using UnityEngine;

namespace Bralezo.Scripts
{
        [Obsolete("UCC Ability")]
    public class InteractiveDrop : Ability
    {
        [SerializeField]
        private Vector2 _minMaxForce;

        [SerializeField]
        private float _maxForceHoldTime;

        private ActorInventory _inventory;

        private int _holdTimeId;

        private float _currentHoldForceValue;

        public override bool IsConcurrent { get { return false; } }

        public override void Awake()
        {
            base.Awake();

            _inventory = m_GameObject.GetComponentInChildren<ActorInventory>();
            if (_inventory == null)
                Debug.LogError("The " + GetType().Name + " ability requires a CharacterInventory component on the same GameObject.");
        }

        protected override void AbilityStarted()
        {
            base.AbilityStarted();

            // Cancel any leftover charge tween so a restart never has two tweens writing the same
            // force value.
            LeanTween.cancel(_holdTimeId);

            // With _minMaxForce (2, 10) and a 2 s hold time, releasing after 1 s leaves the value
            // at 0.5 and the force at 6.
            _holdTimeId = LeanTween.value(0, 1, _maxForceHoldTime)
                .setOnUpdate((float value) => _currentHoldForceValue = Mathf.Lerp(_minMaxForce.x, _minMaxForce.y, value))
                .setOnComplete(() => StopAbility())
                .id;
        }

        protected override void AbilityStopped(bool force)
        {
            base.AbilityStopped(force);

            LeanTween.cancel(_holdTimeId);

            if (_inventory == null || _inventory.HeldItem == null) { return; }

            var itemLook = m_CharacterLocomotion.LookSource;
            Vector3 lookPosition = itemLook.LookPosition(true);
            Vector3 throwForce = itemLook.LookDirection(true) * _currentHoldForceValue;
        }
    }
}
