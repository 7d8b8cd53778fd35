/*
 * Tweens the character's look-at body weight to the held item's LookatBodyWeight when an item is
 * picked up, and back to 0 when it is dropped, driven by the inventory's HeldItemChanged event.
 * Each new tween cancels the previous one and starts from the current weight, so a reversal blends
 * without a jump.
 */
using GodspearP.GTween;
using Opsive.UltimateCharacterController.Character;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Inventory
{
    [RequireComponent(typeof(ActorInventory))]
    public class InventoryBodyLookatSetter : MonoBehaviour
    {
        [SerializeField] private CharacterIK _characterIk;
        [SerializeField] private LeanTweenData _itemPickedUpBodyTween;
        [SerializeField] private LeanTweenData _itemDroppedBodyTween;

        private ActorInventory _characterInventory;
        private int _currentTweenId;

        private void Awake()
        {
            _characterInventory = GetComponent<ActorInventory>();
            _characterInventory.HeldItemChanged += OnHeldItemChanged;
            
            // Starts with no body look-at until an item is picked up.
            _characterIk.LookAtBodyWeight = 0f;
        }

        private void OnHeldItemChanged(Item itemHeld)
        {
            // Branches on the inventory's current HeldItem rather than on the event argument.
            if (_characterInventory.HeldItem != null)
            {
                TweenInBodyWeight(_characterInventory.HeldItem.Data.LookatBodyWeight);
            }
            
            else
            {
                TweenOutBodyWeight();
            }
        }

        private void TweenInBodyWeight(float lookatBodyWeight)
        {
            TweenBodyWeight(lookatBodyWeight, _itemPickedUpBodyTween);
        }

        private void TweenOutBodyWeight()
        {
            TweenBodyWeight(0f, _itemDroppedBodyTween);
        }

        private void TweenBodyWeight(float targetWeight, LeanTweenData tweenData)
        {
            LeanTween.cancel(_currentTweenId);

            _currentTweenId = LeanTween
                .value(_characterIk.LookAtBodyWeight, targetWeight, tweenData.Duration)
                .setData(tweenData)
                .setOnUpdate(val => _characterIk.LookAtBodyWeight = val).id;
        }
    }
}
