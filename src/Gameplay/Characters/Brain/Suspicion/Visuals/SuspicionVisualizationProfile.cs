/*
 * Designer asset describing how a suspicion level is shown: text color, highlight mode, icon
 * sprite and color, and an overlay color with its border size.
 */
using Bralezo.Scripts.Gameplay.UI.Detectables;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters.Brain.Suspicion.Visuals
{
    [CreateAssetMenu(menuName = "Bralezo/Misc/Suspicion Visualization Profile")]
    public class SuspicionVisualizationProfile : ScriptableObject
    {
        public Color TextColor;

        public DetectableHighlightMode HighlightMode;
        
        public Sprite Icon;
        public Color IconColor;

        public Color OverlayColor;
        public float OverlayBorderSize = 0.01f;
    }
}
