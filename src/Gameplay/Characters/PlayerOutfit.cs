/*
 * Asset holding the four colors of one player color scheme: robe, primary, accent and skin.
 */
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters
{
    [CreateAssetMenu(fileName = "ColorScheme", menuName = "Bralezo/Misc/ColorScheme")]
    public class PlayerOutfit : ScriptableObject
    {
        public Color RobeColor;
        public Color PrimaryColor;
        public Color AccentColor;
        public Color SkinColor;
    }
}
