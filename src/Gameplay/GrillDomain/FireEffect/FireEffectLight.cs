/*
 * Drives a Light's intensity from the fuel level and fades it on or off with tweens. SetBrightness
 * always records the wanted intensity, but applies it only while the light is on and no fade is
 * running. TurnOnOff fades from the current intensity to either the wanted value or zero.
 */
using GodspearP.GTween;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.GrillDomain.FireEffect
{
    [RequireComponent(typeof(Light))]
    public class FireEffectLight : MonoBehaviour, IFireEffectComponent
    {
        [SerializeField] private Vector2 _minMaxBrightness = Vector2.up;
        [SerializeField] private LeanTweenData _turnOnData;
        [SerializeField] private LeanTweenData _turnOffData;

        private Light _light;
        private float _wantedIntensity;
        private float _currentIntensity;
        private int _onOffTweenId;
        private bool _isOn = true;

        private void Awake()
        {
            _light = GetComponent<Light>();
            // Seeds the start point of the first fade with the Light's authored intensity.
            _currentIntensity = _light.intensity;
        }

        private void ApplyIntensity(float intensity)
        {
            _currentIntensity = intensity;
            _light.intensity = _currentIntensity;
        }

        public void SetBrightness(float intensity)
        {
            // Maps a 0..1 level onto the range without clamping. For example, range (0.5, 2) and
            // level 0.5 give 0.5 + 1.5 × 0.5 = 1.25.
            _wantedIntensity = Mathf.LerpUnclamped(_minMaxBrightness.x, _minMaxBrightness.y, intensity);
            // During a fade the value is only stored. The fade keeps the target it started with,
            // and the new value shows on the next SetBrightness after the fade ends.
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
            // Off means a true zero intensity here, not the range minimum.
            var targetValue = isOn ? _wantedIntensity : 0;

            if (isSilent)
            {
                ApplyIntensity(targetValue);
                return;
            }

            if (isOn)
            {
                _onOffTweenId = LeanTween.value(gameObject, _currentIntensity, targetValue, _turnOnData.Duration)
                    .setData(_turnOnData).setOnUpdate(val => ApplyIntensity(val)).id;
            }
            else
            {
                _onOffTweenId = LeanTween.value(gameObject, _currentIntensity, targetValue, _turnOffData.Duration)
                    .setData(_turnOffData)
                    .setOnUpdate(val => ApplyIntensity(val)).id;
            }
        }
    }
}
