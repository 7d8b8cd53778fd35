/*
 * Names the voice events an NPC actor can play.
 */
namespace Bralezo.Scripts.Audio {
    public enum NpcActorVoiceEvent {
        Surprised,
        Scream,
        Confused,
        Death
    }
}
