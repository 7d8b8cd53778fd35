/*
 * Shows the screen's resolutions in a dropdown, one entry per width and height, and stores the
 * chosen one as its pretty string in the DisplayResolution setting. The current selection is found
 * by comparing pretty strings, so the stored string and the ToPrettyString output must match
 * exactly.
 */
using System.Collections.Generic;
using System.Linq;

using Bralezo.Scripts.GameSettings;
using Bralezo.Scripts.Utils.Extensions;
using Bralezo.Scripts.Utils.ValueReferences;

using TMPro;

using UnityEngine;

namespace Bralezo.Scripts.Menus.SettingsMenu
{
    [RequireComponent(typeof(TMP_Dropdown))]
    public class ResolutionSelector : MonoBehaviour
    {
        private readonly List<Resolution> _availableResolutions = new();
        private TMP_Dropdown _dropdown;
        private ValueReference<string> DisplayResolution
        {
            get => LocalGameSettings.RuntimeSettings.DisplayResolution;
        }

        private void Awake()
        {
            _dropdown = GetComponent<TMP_Dropdown>();
            _dropdown.onValueChanged.AddListener(DropDown_ValueChanged);
        }

        private void OnDestroy()
        {
            _dropdown.onValueChanged.RemoveListener(DropDown_ValueChanged);
        }

        private void OnEnable()
        {
            RefreshResolutions();
        }

        private void RefreshResolutions()
        {
            _availableResolutions.Clear();

            // Groups modes by size and keeps the highest refresh rate of each, then sorts
            // ascending by width and then height and reverses to put the largest first. For
            // example, 1280x720 at 60 and 144 Hz plus 1920x1080 at 60 Hz become 1920x1080 at 60,
            // then 1280x720 at 144.
            _availableResolutions.AddRange(Screen.resolutions
                .GroupBy(resolution => new { resolution.width, resolution.height })
                .Select(group => group.OrderByDescending(resolution => resolution.refreshRateRatio.value).First())
                .OrderBy(r => r.width)
                .ThenBy(r => r.height)
                .Reverse());

            _dropdown.ClearOptions();
            _dropdown.AddOptions(_availableResolutions.Select(resolution => resolution.ToPrettyString()).ToList());

            var index = _availableResolutions.FindIndex(m => m.ToPrettyString().Equals(DisplayResolution.Value));
            _dropdown.SetValueWithoutNotify(index);
        }

        private void DropDown_ValueChanged(int index)
        {
            if (index < 0 || index >= _availableResolutions.Count) return;

            // Only the pretty string is stored here; this method does not apply the resolution.
            DisplayResolution.Set(_availableResolutions[index].ToPrettyString());
        }
    }
}
