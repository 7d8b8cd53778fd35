using GodspearP.BasicUtilities;
using UnityEngine;

namespace Bralezo.Scripts.Menus.Popups
{
    /// <summary>
    ///     scriptable object used by the popup manager to get popup prefab references.
    /// </summary>
    public class PopupData : SingletonScriptableObject<PopupData>
    {
        [SerializeField] private EnumDictionary<PopupType, BasePopup> _popupPrefabs;
        /// <summary>
        /// Keyed by PopupType; PopupManager creates one instance per entry.
        /// </summary>
        public static EnumDictionary<PopupType, BasePopup> PopupPrefabs => Instance._popupPrefabs;
    }
}
