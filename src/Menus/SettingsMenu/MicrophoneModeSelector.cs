/*
 * Fills a dropdown with the serialized mode labels and selects the label for the current
 * MicrophoneMode, using the enum's integer value as the option index. Choosing an option casts the
 * index back to MicrophoneMode and stores it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Bralezo.Scripts.Audio.VoiceChat;
using Bralezo.Scripts.GameSettings;
using Bralezo.Scripts.Utils.ValueReferences;

using TMPro;

using UnityEngine;

using Object = UnityEngine.Object;
using Log = GodspearP.BasicUtilities.Log<Bralezo.Scripts.Menus.SettingsMenu.MicrophoneModeSelector>;
using Resolution = UnityEngine.Resolution;
using Random = UnityEngine.Random;

namespace Bralezo.Scripts.Menus.SettingsMenu
{
    [RequireComponent(typeof(TMP_Dropdown))]
    public class MicrophoneModeSelector : MonoBehaviour
    {
        [SerializeField] private List<string> _possibleModes = new();
        private TMP_Dropdown _dropdown;
        private ValueReference<MicrophoneMode> CurrentMode => LocalGameSettings.RuntimeSettings.MicrophoneMode;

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
            RefreshPossibleModes();
        }

        private void RefreshPossibleModes()
        {
            _dropdown.ClearOptions();

            // The order of _possibleModes must follow the MicrophoneMode integer values, because
            // the index and the enum value are used interchangeably.
            _dropdown.AddOptions(_possibleModes);

            // For example, a mode whose integer value is 1 selects the second label.
            var index = (int)CurrentMode.Value;
            _dropdown.SetValueWithoutNotify(index);
        }

        private void DropDown_ValueChanged(int index)
        {
            // Indices past the end of the label list are ignored and never cast to a mode.
            if (index < 0 || index >= _possibleModes.Count) return;

            CurrentMode.Set((MicrophoneMode)index);
        }
    }
}
