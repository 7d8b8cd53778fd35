/*
 * A GameEvent payload for a reward grant, holding the god, reward configuration, reward type,
 * world position, a silent flag and a popup delay.
 */
using Bralezo.Scripts.Gameplay.GameEvents;
using Bralezo.Scripts.Utils;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Rituals
{
    public class GrantRewardEvent : GameEvent
    {
        public Gods God { get; set; }
        public RitualRewardConfiguration Reward { get; set; }
        public RewardType RewardType { get; set; } = RewardType.Reward;
        public Vector3 Position { get; set; }
        public bool Silent { get; set; }
        public float PopupDelay { get; set; } = 0f;
    }
}
