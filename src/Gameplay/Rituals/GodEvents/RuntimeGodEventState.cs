/*
 * Runtime god event states from configured through finished, stored as a byte.
 */
namespace Bralezo.Scripts.Gameplay.Rituals.GodEvents {
    public enum RuntimeGodEventState : byte
    {
        Configured,
        Intro,
        Running,
        Cancelled,
        Failed,
        Succeeded,
        Finished
    }
}
