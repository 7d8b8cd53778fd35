/*
 * Holds one named graphics preset: a quality level index plus on/off flags for post-processing,
 * shadows and anti-aliasing, created as an editor asset.
 */
using Bralezo.Scripts.Systems;
using UnityEngine;

namespace Bralezo.Scripts.GameSettings
{
    [CreateAssetMenu(menuName = "Bralezo/Configuration/Graphics Settings")]
    public class GraphicsSettings : IdentifiableScriptableObject
    {
        public string DisplayName;

        public int QualityLevelIndex;

        public bool PostProcessingEnabled;
        public bool ShadowsEnabled;
        public bool AntiAliasingEnabled;
    }
}
