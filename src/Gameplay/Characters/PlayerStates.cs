/*
 * Names internal player states: sitting, eating, leaving and walking to a seat.
 */
namespace Bralezo.Scripts.Gameplay.Characters {
    internal enum PlayerStates
    {
        Sitting,
        Eating,
        Leaving,
        WalkingToSeat
    }
}
