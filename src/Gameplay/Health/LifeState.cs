/*
 * Life states: alive, knocked out or dead.
 */
namespace Bralezo.Scripts.Gameplay.Health {
    public enum LifeState
    {
        Alive,
        KnockedOut,
        Dead
    }
}
