/*
 * Names the body sockets an item can attach to, from hands to head.
 */
namespace Bralezo.Scripts.Gameplay.Inventory {
    public enum ItemSocketType
    {
        RightHand,
        LeftHand,
        Chest,
        Feet,
        Head,
    }
}
