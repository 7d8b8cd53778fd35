/*
 * Fills a dropdown with the available Photon Fusion regions on Start and preselects the one with
 * the lowest ping. GetSelectedRegion returns the first space-separated word of the chosen option's
 * text.
 */
using System.Linq;
using Fusion;
using TMPro;
using UnityEngine;

namespace Bralezo.Scripts.Menus.JoinHostScreen
{
    public class FusionRegionList : MonoBehaviour
    {
        [SerializeField] private TMP_Dropdown _regionDropDown;

        private void Start()
        {
            RefreshRegionDropdown();
        }

        // ReSharper disable once AsyncVoidMethod
        private async void RefreshRegionDropdown()
        {
            var list = await NetworkRunner.GetAvailableRegions();

            _regionDropDown.options.Clear();
            // Null codes become empty options, so each option's index matches its index in the
            // region list, which the IndexOf below relies on.
            _regionDropDown.AddOptions(list.Select(reg => reg.RegionCode ?? "").ToList());

            var defaultRegion = list.OrderBy(reg => reg.RegionPing).FirstOrDefault();
            _regionDropDown.value = list.IndexOf(defaultRegion);
        }

        public string GetSelectedRegion()
        {
            return _regionDropDown.options[_regionDropDown.value].text.Split(' ')[0];
        }
    }
}
