/*
 * Base class for UI that shows a god's ritual progress as a formatted count text and a row of
 * counter elements. The first ritualsCompleted elements are tinted with the god's color.
 * Subclasses pass either a GodProgress or raw counts, and may swap the text component or rebuild
 * the element list from the hierarchy.
 */
using System.Collections.Generic;
using Bralezo.Scripts.Environment;
using Bralezo.Scripts.Gameplay.Rituals.Analytics;
using Bralezo.Scripts.Utils;
using TMPro;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.UI
{
    public abstract class RitualProgressUI : MonoBehaviour
    {
        [SerializeField]
        private string _ritualCountTemplateText = "Ritual {0} of {1}";

        [SerializeField]
        private TMP_Text _ritualCountTextComponent;

        [SerializeField]
        private GodColorSetScriptableObject _ritualCounterColorSet;

        [SerializeField]
        private List<RitualRoomRitualCounterElement> _ritualCounterElements = new ();

        protected void ShowRitualProgress(Gods god, GodProgress progress)
        {
            ShowRitualProgress(god, progress.RitualsCompleted, progress.TotalRitualsToComplete);
        }

        protected void ShowRitualProgress(Gods god, int ritualsCompleted, int totalRituals)
        {
            if (_ritualCountTextComponent != null)
            {
                // The total shown is the totalRituals passed in.
                _ritualCountTextComponent.text = string.Format(_ritualCountTemplateText, ritualsCompleted, totalRituals);
            }

            // Without a color set the text still updates, but the counter elements keep whatever
            // tint they had.
            if (!TryGetRitualProgressColor(god, out Color fillColor))
            {
                return;
            }

            // Clamped so the loop never indexes past the list; for example, 5 completed with 3
            // elements tints all 3.
            int ritualsToHighlight = Mathf.Min(ritualsCompleted, _ritualCounterElements.Count);

            // Every element is reset first, so elements tinted by an earlier, higher count lose
            // their tint.
            foreach (RitualRoomRitualCounterElement element in _ritualCounterElements)
            {
                element?.RestoreDefaultBackgroundFadeColor();
            }

            for (int ritualIndex = 0; ritualIndex < ritualsToHighlight; ritualIndex++)
            {
                _ritualCounterElements[ritualIndex]?.SetBackgroundFadeColor(fillColor);
            }
        }

        protected void SetRitualCountTextComponent(TMP_Text ritualCountTextComponent)
        {
            _ritualCountTextComponent = ritualCountTextComponent;
        }

        protected void SetRitualCountText(string ritualCountText)
        {
            if (_ritualCountTextComponent != null)
            {
                _ritualCountTextComponent.text = ritualCountText;
            }
        }

        /// <summary>
        /// Returns false only when no color set is assigned; otherwise the color comes from
        /// indexing GodColors by the god.
        /// </summary>
        protected bool TryGetRitualProgressColor(Gods god, out Color color)
        {
            if (_ritualCounterColorSet == null)
            {
                color = default;
                return false;
            }

            color = _ritualCounterColorSet.GodColors[god];
            return true;
        }

        /// <summary>
        /// Replaces the element list with every counter element under root, or under this transform
        /// when root is null. Inactive elements are included and elementToExclude is skipped.
        /// Elements are tinted in the order GetComponentsInChildren returns them.
        /// </summary>
        protected void PopulateRitualCounterElementsFromChildren(
            Transform root = null,
            RitualRoomRitualCounterElement elementToExclude = null)
        {
            _ritualCounterElements.Clear();

            foreach (RitualRoomRitualCounterElement element in (root == null ? transform : root)
                     .GetComponentsInChildren<RitualRoomRitualCounterElement>(true))
            {
                if (element != elementToExclude)
                {
                    _ritualCounterElements.Add(element);
                }
            }
        }
    }
}
