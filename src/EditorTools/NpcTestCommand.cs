/*
 * Serializable NPC commands with explicit values, so reordering members keeps stored numbers
 * unchanged.
 */
using System;

namespace Bralezo.Scripts.EditorTools
{
    [Serializable]
    public enum NpcTestCommand {
        PlayArcadeGame = 0,
        GoSmoke = 1,
        BathroomVisit = 2,
        UseJukebox = 3,
        Leave = 4
    }
}
