/*
 * Scene identifiers with explicit values: Null is -1, Menu is 0 and Game is 1.
 */
namespace Bralezo.Scripts {
    public enum SceneName
    {
        Null = -1,
        Menu = 0,
        Game = 1
    }
}
