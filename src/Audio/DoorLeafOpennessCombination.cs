/*
 * Selects whether the openness of several door leaves is averaged or takes the maximum.
 */
namespace Bralezo.Scripts.Audio {
    public enum DoorLeafOpennessCombination
    {
        Average,
        Maximum,
    }
}
