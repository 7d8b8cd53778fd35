/*
 * Asset describing a status effect: its icon, its colors, which timer state counts as active, and
 * which way its timer fill runs.
 */
using Bralezo.Scripts.Systems;
using UnityEngine;

namespace Bralezo.Scripts.CharacterController.StatusEffects
{
    [CreateAssetMenu(menuName = "Bralezo/Characters/Status Effect")]
    public class StatusEffectConfiguration : IdentifiableScriptableObject
    {
        /// <summary>
        /// Chooses which TickTimer state StatusEffectData.IsActive treats as active.
        /// </summary>
        public enum TimerScope
        {
            TimerExpiredOrNotRunning,
            TimerNotRunning,
            TimerNotExpired,
            TimerExpired,
        }

        public enum StatusEffectTimerDirection
        {
            Up,
            Down
        }

        public Sprite Icon;
        public TimerScope ActiveStatus;
        public bool ShowIfPassive;
        public Color ActiveColor;
        public Color PassiveColor;
        public StatusEffectTimerDirection TimerDisplayDirection;
    }
}
