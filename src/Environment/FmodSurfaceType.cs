/*
 * Names five surface materials: asphalt, wood, tile, grass and stone.
 */
namespace Bralezo.Scripts.Environment {
    public enum FmodSurfaceType
    {
        Asphalt,
        Wood,
        Tile,
        Grass,
        Stone,
    }
}
