/*
 * Binds a UI Slider to a float local game setting picked by id. While the component is enabled,
 * moving the slider writes its value into the setting, and each enable reloads the slider from the
 * setting.
 */
using System;

using Bralezo.Scripts.GameSettings;
using Bralezo.Scripts.Utils.ValueReferences;

using TMPro;
using UnityEngine;
using UnityEngine.UI;

using Object = UnityEngine.Object;
using Log = GodspearP.BasicUtilities.Log<Bralezo.Scripts.Menus.SettingsMenu.LocalGameSettingsSlider>;
using Resolution = UnityEngine.Resolution;
using Random = UnityEngine.Random;
namespace Bralezo.Scripts.Menus.SettingsMenu
{
    [RequireComponent(typeof(Slider))]
    public class LocalGameSettingsSlider : MonoBehaviour
    {
        [SerializeField, Tooltip("Must be a float ValueReference.")]
        private LocalGameSetting _settingId;
        private ValueReference<float> _valueReference;

        private Slider _slider;

        private void Awake()
        {
            _slider = GetComponent<Slider>();
        }

        private void OnEnable()
        {
            // Looked up again on each enable, so the slider follows whichever reference the
            // settings hold at that time.
            _valueReference = LocalGameSettings.GetSetting<ValueReference<float>>(_settingId);
            // The listener is added before the stored value is assigned, so that assignment can
            // fire Slider_ValueChanged and write the same value back.
            _slider.onValueChanged.AddListener(Slider_ValueChanged);

            //Refresh the value on Enable
            _slider.value = _valueReference.Value;
        }

        private void OnDisable()
        {
            _slider.onValueChanged.RemoveListener(Slider_ValueChanged);
        }

        private void Slider_ValueChanged(float value)
        {
            _valueReference.Set(value);
        }
    }
}
