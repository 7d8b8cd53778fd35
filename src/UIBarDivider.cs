/*
 * Places evenly spaced divider objects along a UIBar and reports when the bar's value drops below
 * one of them. SetupDivision spawns a divider at each multiple of the gap within 0 to 1. The
 * slider handler then compares the band, or tier, of the new value fraction with the tier of the
 * last one. On a drop it raises ValuePassedDivider and notifies only the divider at the top of the
 * previous band, even when several are crossed in one step.
 */
using System;
using System.Collections.Generic;
using GodspearP.BasicUtilities;
using GodspearP.UIElements;
using UnityEngine;

namespace Bralezo.Scripts
{
    [RequireComponent(typeof(UIBar))]
    public class UIBarDivider : MonoBehaviour
    {
        [SerializeField]
        private Transform _barDividerSpawnParent;

        [RequireInterface(typeof(IUiBarDividerObject))]
        [SerializeField]
        private GameObject _barDivider;

        public event Action ValuePassedDivider;

        private UIBar _uiBar;
        private float _currentGap;

        /// <summary>
        /// A value of -1 makes the first update's previous tier negative, so the first value never
        /// counts as a crossing.
        /// </summary>
        private float _previousTrackedUIBarValue = -1;

        private List<IUiBarDividerObject> _activeDividers = new List<IUiBarDividerObject>();

        private void Awake()
        {
            _uiBar = GetComponent<UIBar>();
            _uiBar.SliderValueChanged += UIBar_SliderValueChanged;
        }

        private void OnDestroy()
        {
            _uiBar.SliderValueChanged -= UIBar_SliderValueChanged;
        }

        private void UIBar_SliderValueChanged(object sender, UIBarEventArgs e)
        {
            float divisionValue = e.Value / e.MaxValue;
            // See which Gap band this value falls into 
            int valueTier = Mathf.FloorToInt(divisionValue / _currentGap);
            int previousValueTier = Mathf.FloorToInt(_previousTrackedUIBarValue / _currentGap);

            // With gap 0.25 and the value falling from 0.6 to 0.4, the tiers go from 2 to 1, so
            // index 1, the divider at 0.5, is notified.
            if (valueTier < previousValueTier && previousValueTier <= _activeDividers.Count && previousValueTier != 0)
            {
                ValuePassedDivider?.Invoke();
                _activeDividers[previousValueTier - 1].UiBarPassedDivider(); // 0 based indexing list
            }
            _previousTrackedUIBarValue = divisionValue;
        }

        public void SetupDivision(float gap)
        {
            // The same gap returns early without respawning dividers; an out-of-range gap is still
            // stored, but it clears the dividers and creates none.
            if (gap == _currentGap) { return; }

            _currentGap = gap;
            DestroyCurrentDividers();

            // Do not create dividers if at the ends of the 0-1 percentage scale
            if (gap <= 0 || gap >= 1) { return; }

            // Truncation decides the count: gap 0.3 gives 3 dividers at 0.3, 0.6 and 0.9, while
            // gap 0.25 gives 4, the last at 1.0.
            int amount = (int) (1.0f / gap);
            for (int i = 0; i < amount; i++)
            {
                float division = gap * (i + 1);

                var uiDivider = SpawnDividerAtDivision(division);
                _activeDividers.Add(uiDivider);
            }
        }

        private IUiBarDividerObject SpawnDividerAtDivision(float currentDivision)
        {
            var divider = Instantiate(_barDivider, _barDividerSpawnParent).GetComponentInChildren<IUiBarDividerObject>();
            var dividerTransform = divider.RectTransform;
            // Setting both x anchors to the same fraction pins the divider at that point across
            // the parent's width and keeps its vertical anchors.
            dividerTransform.anchorMin = new Vector2(currentDivision, dividerTransform.anchorMin.y);
            dividerTransform.anchorMax = new Vector2(currentDivision, dividerTransform.anchorMax.y);
            return divider;
        }

        private void DestroyCurrentDividers()
        {
            foreach (var divider in _activeDividers) {
                Destroy(divider.GameObject);
            }
            _activeDividers.Clear();
        }
    }
}
