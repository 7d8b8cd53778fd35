/*
 * Scales a particle system's emission rate and its transform scale from the fuel level, and fades
 * both on or off. A single 0..1 intensity factor is stored and tweened, and ApplyIntensity maps it
 * onto two independent ranges. SetBrightness clamps and stores the level, but applies it only
 * while the effect is on and no fade is running. TurnOnOff cancels any running fade and moves from
 * the current factor to the wanted one or to 0.
 */
using GodspearP.GTween;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.GrillDomain.FireEffect
{
    [RequireComponent(typeof(ParticleSystem))]
    public class FireEffectParticle : MonoBehaviour, IFireEffectComponent
    {
        [SerializeField] private Vector2 _minMaxRateOverTime = Vector2.up;
        [SerializeField] private Vector2 _minMaxScaleFactor = Vector2.up;
        [SerializeField] private LeanTweenData _turnOnData;
        [SerializeField] private LeanTweenData _turnOffData;

        private ParticleSystem _particleSystem;
        private float _wantedIntensity;
        /// <summary>
        /// Starts at 0, so the first non-silent turn-on fades up from 0.
        /// </summary>
        private float _currentIntensity;
        private int _onOffTweenId;
        private bool _isOn = true;

        private void Awake()
        {
            _particleSystem = GetComponent<ParticleSystem>();
        }

        private void SetSystemRateOverTime(float intensityFactor)
        {
            // For example, range (10, 50) and factor 0.5 give 10 + 40 × 0.5 = 30 particles per
            // second.
            var rateOverTime = Mathf.LerpUnclamped(_minMaxRateOverTime.x, _minMaxRateOverTime.y, intensityFactor);
            // The emission module is a struct view onto the system, so setting it through this
            // local still changes the particle system.
            var particleEmission = _particleSystem.emission;
            particleEmission.rateOverTime = new ParticleSystem.MinMaxCurve(rateOverTime);
        }

        private void SetSystemScale(float intensityFactor)
        {
            var scaleFactor = Mathf.LerpUnclamped(_minMaxScaleFactor.x, _minMaxScaleFactor.y, intensityFactor);
            // Uniform scale on all three axes. With the default range (0, 1), a factor of 0
            // shrinks the object to nothing.
            transform.localScale = new Vector3(scaleFactor, scaleFactor, scaleFactor);
        }

        private void ApplyIntensity(float intensity)
        {
            _currentIntensity = intensity;
            SetSystemRateOverTime(_currentIntensity);
            SetSystemScale(_currentIntensity);
        }

        public void SetBrightness(float newIntensity)
        {
            _wantedIntensity = Mathf.Clamp(newIntensity, 0, 1);

            // During a fade only the stored value changes. The fade keeps its original target.
            if (!_isOn || LeanTween.isTweening(_onOffTweenId))
            {
                return;
            }

            ApplyIntensity(_wantedIntensity);
        }

        public void TurnOnOff(bool isOn, bool isSilent)
        {
            _isOn = isOn;
            LeanTween.cancel(_onOffTweenId);
            // Off is factor 0, which gives each range's minimum, not necessarily zero emission.
            var targetValue = isOn ? _wantedIntensity : 0;

            if (isSilent)
            {
                ApplyIntensity(targetValue);
                return;
            }

            if (isOn)
            {
                _onOffTweenId = LeanTween.value(gameObject, _currentIntensity, targetValue, _turnOnData.Duration)
                    .setData(_turnOnData)
                    .setOnUpdate((val) => ApplyIntensity(val)).id;
            }
            else
            {
                _onOffTweenId = LeanTween.value(gameObject, _currentIntensity, targetValue, _turnOffData.Duration)
                    .setData(_turnOffData)
                    .setOnUpdate((val) => ApplyIntensity(val)).id;
            }
        }
    }
}
