/*
 * Fills a TMP dropdown with the display names of the serialized graphics settings each time it is
 * enabled. It then selects the entry whose UniqueId matches the current runtime graphics setting.
 * Picking an entry writes that settings object into the runtime value reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Bralezo.Scripts.GameSettings;
using Bralezo.Scripts.Utils.ValueReferences;

using TMPro;
using UnityEngine;

using Object = UnityEngine.Object;
using Log = GodspearP.BasicUtilities.Log<Bralezo.Scripts.Menus.SettingsMenu.GraphicsSettingsSelector>;
using Resolution = UnityEngine.Resolution;
using Random = UnityEngine.Random;

namespace Bralezo.Scripts.Menus.SettingsMenu
{
    [RequireComponent(typeof(TMP_Dropdown))]
    public class GraphicsSettingsSelector : MonoBehaviour
    {
        [SerializeField] private List<GraphicsSettings> _possibleSettings = new();
        private TMP_Dropdown _dropdown;
        private ValueReference<GraphicsSettings> CurrentSettings => LocalGameSettings.RuntimeSettings.GraphicsSettings;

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
            _dropdown.ClearOptions();
            // Options are added in list order, so a dropdown index is also the index into
            // _possibleSettings.
            _dropdown.AddOptions(_possibleSettings.Select(p=> p.DisplayName).ToList());

            var index = _possibleSettings.FindIndex(m => m.UniqueId.Equals(CurrentSettings.Value?.UniqueId));
            // WithoutNotify keeps the refresh from firing DropDown_ValueChanged and writing the
            // setting back.
            _dropdown.SetValueWithoutNotify(index);
        }

        private void DropDown_ValueChanged(int index)
        {
            // Indices outside the list are ignored.
            if (index < 0 || index >= _possibleSettings.Count) return;
            CurrentSettings.Set(_possibleSettings[index]);
        }
    }
}
