/*
 * Low, medium or high impact level for a ritual reward.
 */
namespace Bralezo.Scripts.Gameplay.Rituals {
    public enum RewardImpactLevel
    {
        Low,
        Medium,
        High
    }
}
