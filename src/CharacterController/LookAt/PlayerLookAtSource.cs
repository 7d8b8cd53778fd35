/*
 * Supplies a world point for a player to look at: the fixed target if one is assigned, else a
 * point in front of the camera pivot.
 */
namespace Bralezo.Scripts.CharacterController.LookAt {
    using CharacterController.LookAt;
    using UnityEngine;
    using UnityEngine.Serialization;

    public class PlayerLookAtSource : MonoBehaviour, IActorLookAtTargetProvider {
        [SerializeField, Tooltip("If no fixed target will look in the direction of the camera.")]
        private Transform _cameraPivot;

        [FormerlySerializedAs("FixedTarget"), Tooltip("Fixed target to look at.")]
        public Transform FixedLookAt;

        public Vector3 GetLookAtTarget(bool eyesLookAt = false) {
            if (FixedLookAt != null) {
                return FixedLookAt.position;
            }

            // One unit along the pivot's forward, so the point turns with the camera.
            return _cameraPivot.position + _cameraPivot.forward;
        }
    }
}
