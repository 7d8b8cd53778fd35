/*
 * Shows the build label followed by a space and the version number in a text element on Start.
 */
using GodspearP.BasicUtilities;
using TMPro;
using UnityEngine;

namespace Bralezo.Scripts.Menus.MainMenu
{
    public class VersionNumberText : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _versionNumberText;

        private void Start()
        {
            _versionNumberText.text = BuildSettings.Current.BuildLabel + " " + VersionNumberScriptableObject.VersionWithoutBundle;
        }
    }
}
