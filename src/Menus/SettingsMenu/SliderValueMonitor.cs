/*
 * Every frame, after updates, writes the slider's value rounded to the nearest integer into the
 * label, so 0.6 shows as 1.
 */
using System;

using TMPro;

using UnityEngine;
using UnityEngine.UI;

using Object = UnityEngine.Object;
using Log = GodspearP.BasicUtilities.Log<Bralezo.Scripts.Menus.SettingsMenu.SliderValueMonitor>;
using Resolution = UnityEngine.Resolution;
using Random = UnityEngine.Random;
namespace Bralezo.Scripts.Menus.SettingsMenu
{
    public class SliderValueMonitor : MonoBehaviour
    {
        [SerializeField] Slider _slider;
        [SerializeField] TMP_Text _label;

        private void LateUpdate()
        {
            _label.text = Mathf.RoundToInt(_slider.value).ToString();
        }
    }
}
