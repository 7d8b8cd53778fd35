/*
 * Holds inspector-set labels and cooldown flags and applies them to a primary and a secondary
 * context info entry. Apply hides an entry whose label is null or empty, otherwise writes the
 * label, and clears the entry's cooldown flag when cooldown display is off. It never sets a
 * visible style and never turns a cooldown on, so callers must do that themselves.
 */
using System;
using Bralezo.Scripts.Gameplay.UI.PlayerActions;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Inventory.ItemUsage
{
    [Serializable]
    public class ItemActionContextInfoSettings
    {
        [Tooltip("Leave empty to not show primary action info.")]
        public string PrimaryLabel;
        public bool PrimaryShowCooldown;
        [Tooltip("Leave empty to not show secondary action info.")]
        public string SecondaryLabel;
        public bool SecondaryShowCooldown;

        public void Apply(PlayerActionContextInfo primary, PlayerActionContextInfo secondary)
        {
            if (string.IsNullOrEmpty(PrimaryLabel))
                primary.DisplayStyle = PlayerActionContextInfoStyle.Hidden;
            else
            {
                primary.Label = PrimaryLabel;
            }
            if (!PrimaryShowCooldown)
                primary.IsOnCooldown = false;
            
            if (string.IsNullOrEmpty(SecondaryLabel))
                secondary.DisplayStyle = PlayerActionContextInfoStyle.Hidden;
            else
            {
                secondary.Label = SecondaryLabel;
            }
            if (!SecondaryShowCooldown)
                secondary.IsOnCooldown = false;
        }
    }
}
