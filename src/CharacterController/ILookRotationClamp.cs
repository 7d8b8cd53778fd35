using UnityEngine;

namespace Bralezo.Scripts.CharacterController {
    /// <summary>  Provider for the pitch clamp related to the Actor. </summary>
    public interface ILookRotationClamp
    {
        /// <summary>
        /// Takes the look rotation and decides how far up and down the Actor can look
        /// </summary>
        /// <returns>A Vector2 containing the Pitch, Yaw of how far the Actor is currently pitching, yawing</returns>
        public Vector2 ClampLookRotation(Vector2 lookRotation);
    }
}
