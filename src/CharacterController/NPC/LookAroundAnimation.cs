/*
 * Stores a look-around motion as yaw and pitch curves sampled over normalized time, scales each by
 * its multiplier, and turns one sample into a rotation.
 */
using Bralezo.Scripts.Systems;
using UnityEngine;

namespace Bralezo.Scripts.CharacterController.NPC
{
    [CreateAssetMenu(menuName = "Bralezo/Characters/Look Around Animation")]
    public class LookAroundAnimation : IdentifiableScriptableObject
    {
        public float Duration;
        
        [Tooltip("If true animation should play identical across all actors.")]
        public bool SynchronizeAcrossActors;
        
        public AnimationCurve Yaw;
        public AnimationCurve Pitch;

        /// <summary>
        /// The curve values are plain scale factors: a yaw curve value of 0.5 gives 45 degrees with
        /// the default multiplier.
        /// </summary>
        public float YawMultiplier = 90.0f;
        public float PitchMultiplier = 20.0f;

        public Quaternion Evaluate(float normalizedTime)
        {
            float yaw = Yaw.Evaluate(normalizedTime) * YawMultiplier;
            // Pitch is negated because a positive Euler X angle tilts forward down in Unity, so a
            // curve value of 1 with multiplier 20 becomes -20 degrees and looks up.
            return Quaternion.Euler(-Pitch.Evaluate(normalizedTime) * PitchMultiplier, yaw, 0.0f);
        }
    }
}
