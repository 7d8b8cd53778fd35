/*
 * Holds one speed-change entry: the input that triggers it, the multiplier it applies and its UI
 * settings. ResetRuntimeStatus forwards to the input config and does nothing when none is
 * assigned.
 */
using Bralezo.Scripts.Gameplay.UI.PlayerActions;
using Bralezo.Scripts.Input;
using UnityEngine;

namespace Bralezo.Scripts.CharacterController.Abilities.SpeedChange
{
    [System.Serializable]
    public class SpeedChangeInputData
    {
        [SerializeField] private InputActionConfig _speedChangeInput;
        /// <summary>
        /// Used as-is as the movement multiplier while this entry is selected.
        /// </summary>
        [SerializeField] private float _speedChangeMultiplier;
    
        [SerializeField] private PlayerActionContextInfoSettings _actionInfoSettings;
        public InputActionConfig SpeedChangeInput => _speedChangeInput;
        public float Multiplier => _speedChangeMultiplier;
        public PlayerActionContextInfoSettings ActionInfoSettings => _actionInfoSettings;
        public bool IsRuntimeActive { get; set; }

        public void ResetRuntimeStatus()
        {
            if (SpeedChangeInput != null)
            {
                SpeedChangeInput.ResetRuntimeStatus();
            }
        }
    }
}
