/*
 * Serializable per-action settings that fill a PlayerActionContextInfo with its group, display
 * order and a label chosen by style. A style whose label is empty is turned into Hidden, which is
 * how empty Active or Impossible labels hide the info.
 */
using Bralezo.Scripts.Theme;
using UnityEngine.Serialization;

namespace Bralezo.Scripts.Gameplay.UI.PlayerActions
{
    [System.Serializable]
    public class PlayerActionContextInfoSettings
    {
        public PlayerActionContextInfoGroup ContextInfoGroup;
        public bool ShowContextInfo = true;
        public int DisplayOrder;

        [UnityEngine.Tooltip("Show cooldown bar if cooldown busy.")]
        public bool ShowCooldown = true;

        [FormerlySerializedAs("DefaultLabel")] [UnityEngine.Tooltip("Shown if action can be started.")] public string PossibleLabel;
        [UnityEngine.Tooltip("Shown if action is active. Leave empty to hide if active.")] public string ActiveLabel;
        [UnityEngine.Tooltip("Shown if action cannot be started. Leave empty to hide if impossible.")] public string ImpossibleLabel;

        public void InitializeMissingLabels()
        {
        }

        public bool IsStyleSupported(PlayerActionContextInfoStyle style)
        {
            var label = GetLabelForStyle(style);
            return !string.IsNullOrEmpty(label);
        }

        public void Apply(PlayerActionContextInfo contextInfo, PlayerActionContextInfoStyle style)
        {
            contextInfo.InfoGroup = ContextInfoGroup;
            contextInfo.DisplayOrder.Set(DisplayOrder);
            // Example: Impossible with an empty ImpossibleLabel gives style Hidden and an empty
            // label.
            contextInfo.DisplayStyle = IsStyleSupported(style) ? style : PlayerActionContextInfoStyle.Hidden;
            contextInfo.Label = GetLabelForStyle(style);
        }

        private string GetLabelForStyle(PlayerActionContextInfoStyle style)
        {
            // Any style other than Active and Impossible, Hidden included, reads PossibleLabel.
            return style switch
            {
                PlayerActionContextInfoStyle.Active => ActiveLabel,
                PlayerActionContextInfoStyle.Impossible => ImpossibleLabel,
                _ => PossibleLabel
            };
        }
    }
}
