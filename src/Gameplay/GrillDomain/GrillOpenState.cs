/*
 * Closed, open or wide-open grill states stored as a byte.
 */
namespace Bralezo.Scripts.Gameplay.GrillDomain {
    public enum GrillOpenState : byte
    {
        Closed,
        Open,
        WideOpen
    }
}
