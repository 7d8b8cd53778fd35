/*
 * A footstep emitter that drops plays arriving within a minimum interval. Before each play it sets
 * the FMOD "FootstepType" parameter from the surface reported by a CharacterSurfaceDetector found
 * under the character's root.
 */
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.Environment;
using UnityEngine;

namespace Bralezo.Scripts.Audio
{
    public class FootstepAudio : BaseSoundEvent
    {
        private const string FootstepTypeParameter = "FootstepType";

        [SerializeField]
        [Min(0f)]
        private float _minimumInterval = 0.08f;

        private FmodSurfaceType _footstepType;
        private CharacterSurfaceDetector _surfaceDetector;
        private float _lastPlayTime = float.NegativeInfinity;

        protected override void Start()
        {
            base.Start();
            // May stay null, in which case every step uses the last stored type, which is the
            // enum's default at first.
            _surfaceDetector = transform.root.GetComponentInChildren<CharacterSurfaceDetector>();
        }

        #region Footstep Type

        private void SetFootstepType(FmodSurfaceType footstepType)
        {
            _footstepType = footstepType;
            SetParameter(FootstepTypeParameter, (float)_footstepType);
        }

        #endregion

        #region Play Footstep

        /// <summary>
        /// Uses scaled Time.time, so the interval stretches with the time scale. Setting the
        /// parameter again after base.Play applies the stored type to the instances that play
        /// started, even when no surface was detected.
        /// </summary>
        public override void Play()
        {
            if (Time.time - _lastPlayTime < _minimumInterval)
            {
                return;
            }

            if (_surfaceDetector != null && _surfaceDetector.CheckSurface() != null)
            {
                SetFootstepType(_surfaceDetector.CheckSurface().SurfaceType);
            }

            _lastPlayTime = Time.time;

            base.Play();
            SetParameter(FootstepTypeParameter, (float)_footstepType);
        }

        #endregion 
    }
}
