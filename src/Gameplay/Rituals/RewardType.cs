/*
 * Kinds of ritual reward outcome, stored as a byte.
 */
namespace Bralezo.Scripts.Gameplay.Rituals {
    public enum RewardType : byte
    {
        Favour,
        Wrath,
        Reward,
        Punishment
    }
}
