/*
 * Combinable NPC behaviour bits in a ushort; the thirteen flags use bits 0 to 12, leaving bits 13
 * to 15 free. For example, Worried | Searching is 4 + 8 = 12.
 */
using System;

namespace Bralezo.Scripts.Gameplay.Characters {
    [Flags]
    public enum NpcBehaviourFlags : ushort
    {
        None = 0,
        WantsFood = 1 << 0,
        HasEaten = 1 << 1,
        Worried = 1 << 2,
        Searching = 1 << 3,
        Investigating = 1 << 4,
        Curious = 1 << 5,
        Hypnotized = 1 << 6,
        Panicked = 1 << 7,
        Hunting = 1 << 8,
        SuspicionActive = 1 << 9,
        ForcedLeaving = 1 << 10,
        StartedEating = 1 << 11,
        Alerted = 1 << 12
    }
}
