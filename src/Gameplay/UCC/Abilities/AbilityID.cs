/*
 * Lists ability identifiers, with None as the zero default before the named abilities.
 */
using System;

namespace Bralezo.Scripts.Gameplay.UCC.Abilities
{
    [Obsolete("UCC class, uses shared mode as well")]
    public enum AbilityID
    {
        None,
        Chant,
        CustomerDeath,
        CustomInteract,
        DropOrThrow,
        Emote,
        InteractivePickup,
    }
}
