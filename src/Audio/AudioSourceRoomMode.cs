/*
 * Lists the ways an audio source can be assigned to a room.
 */
namespace Bralezo.Scripts.Audio {
    public enum AudioSourceRoomMode
    {
        Automatic,
        FixedRoom,
        Portal,
    }
}
