/*
 * Groups suspicion profiles into customer or police, stored as a byte.
 */
namespace Bralezo.Scripts.Gameplay.Characters.Brain.Suspicion {
    public enum SuspicionProfileGroup : byte
    {
        Customer,
        Police,
    }
}
