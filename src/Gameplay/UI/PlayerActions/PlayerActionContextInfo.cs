/*
 * Holds the display data for one player action: its provider, group, order, style, label, input
 * binding and cooldown state. Highlight preparation is handed back to the provider that created
 * the entry.
 */
using Bralezo.Scripts.CharacterController.Detectables;
using Bralezo.Scripts.Input;
using Bralezo.Scripts.Utils.ValueReferences;

namespace Bralezo.Scripts.Gameplay.UI.PlayerActions
{
    public class PlayerActionContextInfo
    {
        public IPlayerActionContextInfoProvider Provider { get; set; }
        
        public PlayerActionContextInfoGroup InfoGroup { get; set; }
        
        /// <summary>
        /// The property is get-only; only its value changes. The getter subscribes to it and
        /// re-sorts whenever the value changes.
        /// </summary>
        public ValueReference<int> DisplayOrder { get; } = new();
        
        public PlayerActionContextInfoStyle DisplayStyle { get; set; }
        
        public string Label { get; set; }

        public InputActionConfig InputActionConfig { get; set; }
        
        public bool IsOnCooldown { get; set; }
        
        public float NormalizedCooldown { get; set; }

        /// <summary>
        /// Does nothing when no provider is set, so the detectable's highlight mode keeps its
        /// previous value.
        /// </summary>
        public void PrepareForDisplay(DetectableObjectContextInfo detectableContextInfo)
        {
            Provider?.PrepareForDisplay(this, detectableContextInfo);
        }
    }
}
