/*
 * Names the two sexes an NPC trait can take.
 */
namespace Bralezo.Scripts.Gameplay.Characters.Traits {
    public enum NpcSex
    {
        Man, 
        Woman
    }
}
