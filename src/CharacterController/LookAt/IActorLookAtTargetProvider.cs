/*
 * Returns a look-at point as a Vector3; eyesLookAt defaults to false.
 */
namespace Bralezo.Scripts.CharacterController.LookAt {
    public interface IActorLookAtTargetProvider
    {
        public UnityEngine.Vector3 GetLookAtTarget(bool eyesLookAt = false);
    }
}
