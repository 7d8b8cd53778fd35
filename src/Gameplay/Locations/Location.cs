/*
 * Names the game locations, from restaurant and kitchen to outside.
 */
namespace Bralezo.Scripts.Gameplay.Locations {
    public enum Location
    {
        Restaurant,
        RitualRoom,
        RitualRoomHallway,
        Toilet,
        Kitchen,
        Shack,
        Outside,
    }
}
