/*
 * Tracks how many serving levels remain on a networked food plate and shows that count through the
 * UI state handler and the item's data. Spawned starts CurrentLevels at _maxLevels and calls the
 * render handler directly. SetAmountEaten and RemoveLevel then lower the count, and the
 * OnChangedRender handler swaps to the eaten item data as soon as any level is gone.
 */
using Fusion;
using Bralezo.Scripts.Gameplay.Inventory;
using Bralezo.Scripts.Theme;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters.Items
{
    [RequireComponent(typeof(Item))]
    public class FoodPlate : ItemNetworkComponent
    {
        [SerializeField]
        private int _maxLevels = 4;

        [SerializeField]
        private ItemData _fullItemData;

        [SerializeField]
        private ItemData _eatenItemData;

        [Tooltip("Item to spawn when this plate gets eaten.")]
        [SerializeField]
        private ItemData _moneyItemToSpawn;

        [SerializeField]
        private UiStateHandler _stateHandler;

        [Networked, OnChangedRender(nameof(OnCurrentLevelsChangedRender))]
        public int CurrentLevels { get; set; }

        public int MaxLevels => _maxLevels;
        /// <summary>
        /// True for any count below the maximum, so a plate with one level removed already counts
        /// as eaten.
        /// </summary>
        public bool HasBeenEaten => CurrentLevels < MaxLevels;

        public bool IsFinished => CurrentLevels == 0;

        public ItemData MoneyItemToSpawn => _moneyItemToSpawn;

        public override void Spawned()
        {
            CurrentLevels = _maxLevels;

            OnCurrentLevelsChangedRender();
        }

        public void SetAmountEaten(float progress)
        {
            // With 4 levels, progress 0.3 gives FloorToInt(0.7 × 4) = 2, progress 0 keeps 4 and
            // progress 1 gives 0.
            CurrentLevels = Mathf.FloorToInt((1f - progress) * MaxLevels);
        }

        private void OnCurrentLevelsChangedRender()
        {
            _stateHandler.ApplyState(CurrentLevels);
            Item.ChangeItemData(HasBeenEaten ? _eatenItemData : _fullItemData);
        }

        public void RemoveLevel()
        {
            // Clamped at 0, so removing a level from a finished plate leaves IsFinished true.
            CurrentLevels = Mathf.Max(0, CurrentLevels - 1);
        }
    }
}
