/*
 * Mirrors a bool local game setting on a toggleable element. On enable it pushes the stored value
 * into the toggle, and the toggled-on and toggled-off callbacks write true or false back into the
 * setting.
 */
using System;

using Bralezo.Scripts.GameSettings;
using Bralezo.Scripts.Utils.ValueReferences;

using GodspearP.UIElements;

using TMPro;
using UnityEngine;
using UnityEngine.UI;

using Object = UnityEngine.Object;
using Log = GodspearP.BasicUtilities.Log<Bralezo.Scripts.Menus.SettingsMenu.LocalGameSettingsToggle>;
using Resolution = UnityEngine.Resolution;
using Random = UnityEngine.Random;

namespace Bralezo.Scripts.Menus.SettingsMenu
{
    /// <summary>
    ///     class used to monitor a bool ValueReference and display it as a toggle.
    /// </summary>
    public class LocalGameSettingsToggle : ToggleableElementReactor
    {
        [SerializeField, Tooltip("Must be a bool ValueReference.")]
        private LocalGameSetting _settingId;

        private ValueReference<bool> _valueReference;

        private void OnEnable()
        {
            // Fetched on each enable, before the toggle is set, because the toggle callbacks write
            // through this reference.
            _valueReference = LocalGameSettings.GetSetting<ValueReference<bool>>(_settingId);
            ToggleableElement.SetToggle(_valueReference.Value, true);
        }

        protected override void OnToggledOn()
        {
            _valueReference.Set(true);
        }

        protected override void OnToggledOff()
        {
            _valueReference.Set(false);
        }
    }
}
