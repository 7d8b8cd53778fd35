/*
 * Exposes a read-only spawned state that implementers report through IsSpawned.
 */
namespace Bralezo.Scripts.Utils.Network
{
    public interface ISpawnAware
    {
        public bool IsSpawned { get; }
    }
}
