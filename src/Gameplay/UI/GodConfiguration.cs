/*
 * Asset, creatable from the Bralezo menu, holding a god's icon, light and dark UI colours and a
 * selection flag.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Bralezo.Scripts.Gameplay.UI
{
    [CreateAssetMenu(menuName = "Bralezo/God Configuration")]
    public class GodConfiguration : ScriptableObject
    {
        public Sprite GodIcon;
        /// <summary>
        /// Keeps colours saved under the old UiColor name.
        /// </summary>
        [FormerlySerializedAs("UiColor")]
        public Color UiLightColor;
        public Color UiDarkColor;

        public bool IsSelectedGod;
    }
}
