// Stand-in for GodspearP.BasicUtilities' VersionNumberScriptableObject (working: the version asset, loaded from
// Resources/VersionNumberScriptableObject, e.g. {"$type": "GodspearP.BasicUtilities.VersionNumberScriptableObject",
// "_major": 1, "_minor": 2, "_patch": 3, "_bundle": 45}).
using UnityEngine;

namespace GodspearP.BasicUtilities
{
    public class VersionNumberScriptableObject : SingletonScriptableObject<VersionNumberScriptableObject>
    {
        [SerializeField] private int _major;
        [SerializeField] private int _minor;
        [SerializeField] private int _patch;
        [SerializeField] private int _bundle;

        /// <summary>
        /// "major.minor.patch", without the bundle (build) number; empty when the asset is missing.
        /// </summary>
        public static string VersionWithoutBundle =>
            Instance == null ? string.Empty : $"{Instance._major}.{Instance._minor}.{Instance._patch}";
    }
}
