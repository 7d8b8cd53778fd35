/*
 * On each enable, lists the microphones reported by FmodMicrophoneGetter in a dropdown and selects
 * the one equal to GlobalGameSettings.SelectedMicrophone. Picking an option assigns that
 * microphone through GlobalGameSettings, which stores its name and raises the change event.
 */
using System.Collections.Generic;
using System.Linq;

using Bralezo.Scripts.Audio.VoiceChat;

using TMPro;

using UnityEngine;

namespace Bralezo.Scripts.Menus.SettingsMenu
{
    [RequireComponent(typeof(TMP_Dropdown))]
    public class MicrophoneSelector : MonoBehaviour
    {
        private List<MicrophoneInfo> _setMicrophones = new();
        private TMP_Dropdown _dropDown;

        private void Awake()
        {
            _dropDown = GetComponent<TMP_Dropdown>();
            _dropDown.onValueChanged.AddListener(DropDown_ValueChanged);
        }

        private void OnDestroy()
        {
            _dropDown.onValueChanged.RemoveListener(DropDown_ValueChanged);
        }

        private void OnEnable()
        {
            RefreshMicrophones();
        }

        private void RefreshMicrophones()
        {
            var microphones = FmodMicrophoneGetter.GetMicrophones();
            // Kept so a later dropdown index maps into the same list that built the options, even
            // if the devices change before the next enable.
            _setMicrophones = microphones;

            _dropDown.ClearOptions();
            _dropDown.AddOptions(microphones.Select(p=> p.DisplayName).ToList());

            var selectedIndex = microphones.FindIndex(m => m.Equals(GlobalGameSettings.SelectedMicrophone));
            _dropDown.SetValueWithoutNotify(selectedIndex);
        }

        private void DropDown_ValueChanged(int index)
        {
            if (index < 0 || index >= _setMicrophones.Count) return;

            GlobalGameSettings.SelectedMicrophone = _setMicrophones[index];
        }
    }
}
