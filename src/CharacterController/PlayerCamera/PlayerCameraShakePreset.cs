/*
 * Names preset camera shakes for game moments such as knockouts, kills or meteor impacts.
 */
namespace Bralezo.Scripts.CharacterController.PlayerCamera {
    public enum PlayerCameraShakePreset
    {
        Knockout,
        Kill,
        RitualRoomRotation,
        GodEventAnnouncement,
        CurseUnleashed,
        MeteorImpact,
        Airhorn
    }
}
