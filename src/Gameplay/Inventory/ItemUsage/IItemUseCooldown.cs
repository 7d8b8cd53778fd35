/*
 * Exposes an item use's cooldown length in seconds.
 */
namespace Bralezo.Scripts.Gameplay.Inventory.ItemUsage {
    public interface IItemUseCooldown
    {
        public float CooldownInSeconds { get; }
    }
}
