/*
 * Combinable item tag bits; None is zero and each tag has its own bit, with values 1 through 16.
 */
using System;

namespace Bralezo.Scripts.Gameplay.Inventory {
    [Flags]
    public enum ItemTag
    {
        None = 0,
        Tool = 1,
        RitualIngredient = 1 << 1,
        Weapon = 1 << 2,
        Spoilable = 1 << 3,
        MachineInput = 1 << 4
    }
}
