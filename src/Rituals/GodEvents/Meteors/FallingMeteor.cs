/*
 * Drives one meteor impact per call. It plays the particle effect for the given god and, after a
 * delay, lets the kill trigger act for a limited time and publishes a camera shake from the impact
 * point. After a separate completion delay it reports through the callback. With the default
 * values, killing is active from 0.5 s to 1.5 s and the callback runs at 2 s. Each timer is a
 * LeanTween delayed call on this object.
 */
using System;

using Bralezo.Scripts.CharacterController.PlayerCamera;
using Bralezo.Scripts.Utils;

using GodspearP.BasicUtilities;

using GodspearP.GTween;

using UnityEngine;
using UnityEngine.Serialization;


namespace Bralezo.Scripts.Rituals.GodEvents.Meteors
{
    public class FallingMeteor : MonoBehaviour
    {
        [SerializeField][FormerlySerializedAs("_metiorParticles")]
        private EnumDictionary<Gods, ParticleSystem> _meteorParticles = new EnumDictionary<Gods, ParticleSystem>();

        [SerializeField] private KillActorTrigger _killTrigger;
        [SerializeField] private float _killDelay = 0.5f;
        [SerializeField] private float _killDuration = 1f;
        [SerializeField] private float _completionDelay = 2f;

        /// <summary>
        /// One shake event instance is reused on every impact; its source position is set again
        /// before each publish.
        /// </summary>
        private readonly PlayerCameraShakeEvent _cameraShake = new PlayerCameraShakeEvent(PlayerCameraShakePreset.MeteorImpact);
        private PlaceObjectOnGround _placeObjectOnGround;
        private bool _isFalling;

        /// <summary>
        /// Runs a fall with a fixed god and a callback that only logs.
        /// </summary>
        private void TestFallDown()
        {
            this.FallDown(Gods.AllSeeingRibEye, () => Debug.Log("Meteor has fallen down!"));
        }

        private void Awake()
        {
            this._placeObjectOnGround = this.GetComponent<PlaceObjectOnGround>();
            // The trigger starts harmless and kills only inside the window opened by FallDown.
            this._killTrigger.CanKill = false;
        }

        internal void FallDown(Gods god, Action onFallen)
        {
            // A call made while a fall is in progress is dropped, and its callback never runs.
            if (this._isFalling)
            {
                return;
            }
            
            this._isFalling = true;
            // Throws if no particle system is mapped for the given god.
            this._meteorParticles[god].Play();
            LeanTween.delayedCall(this.gameObject, this._killDelay, () =>
            {
                this._killTrigger.CanKill = true;
                this._cameraShake.HasSourcePosition = true;
                this._cameraShake.SourcePosition = this._killTrigger.transform.position;
                this._cameraShake.Publish();

                LeanTween.delayedCall(this.gameObject, this._killDuration, () =>
                {
                    this._killTrigger.CanKill = false;
                });
            });
            // This timer starts at the call, not after the kill window, so a completion delay
            // shorter than killDelay plus killDuration would report the fall before the trigger
            // turns off.
            LeanTween.delayedCall(this.gameObject, this._completionDelay, () =>
            {
                onFallen?.Invoke();
                this._isFalling = false;
            });
        }
    }
}
