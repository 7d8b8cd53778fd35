/*
 * Drives a LumenEffectPlayer's brightness from the fuel level and fades it on or off. Tweens and
 * the stored intensities stay in a clamped 0..1 space, and only ApplyIntensity maps them onto the
 * brightness range. SetBrightness applies the new level right away only when the effect is on and
 * no fade is running.
 */
using DistantLands.Lumen;
using GodspearP.GTween;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.GrillDomain.FireEffect
{
    [RequireComponent(typeof(LumenEffectPlayer))]
    public class FireEffectLumen : MonoBehaviour, IFireEffectComponent
    {
        [SerializeField] private Vector2 _minMaxBrightness = Vector2.up;
        [SerializeField] private LeanTweenData _turnOnData;
        [SerializeField] private LeanTweenData _turnOffData;

        private LumenEffectPlayer _effectPlayer;
        private float _wantedIntensity;
        /// <summary>
        /// Not seeded in Awake, so until ApplyIntensity first runs it is 0, and an early fade on
        /// starts from 0.
        /// </summary>
        private float _currentIntensity;
        private int _onOffTweenId;
        private bool _isOn = true;

        private void Awake()
        {
            _effectPlayer = GetComponent<LumenEffectPlayer>();
        }

        private void ApplyIntensity(float intensity)
        {
            _currentIntensity = intensity;
            // For example, range (0.2, 1) and factor 0.5 give brightness 0.2 + 0.8 × 0.5 = 0.6.
            _effectPlayer.brightness = Mathf.LerpUnclamped(_minMaxBrightness.x, _minMaxBrightness.y, intensity);
            // Runs on every tween update as well, so each frame of a fade calls RedoEffect.
            _effectPlayer.RedoEffect();
        }

        public void SetBrightness(float intensity)
        {
            // Clamped here because ApplyIntensity lerps unclamped.
            _wantedIntensity = Mathf.Clamp(intensity, 0, 1);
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
            // A target of 0 maps to the range minimum, so off is zero brightness only when that
            // minimum is 0.
            var targetValue = isOn ? _wantedIntensity : 0;

            if (isSilent)
            {
                ApplyIntensity(targetValue);
                return;
            }

            if (isOn)
            {
                // This tween starts from _currentIntensity, which ApplyIntensity keeps
                // updated.
                _onOffTweenId = LeanTween.value(gameObject, _currentIntensity, targetValue, _turnOnData.Duration)
                    .setData(_turnOnData).setOnUpdate((val) => ApplyIntensity(val)).id;
            }
            else
            {
                _onOffTweenId = LeanTween.value(gameObject, _currentIntensity, targetValue, _turnOffData.Duration)
                    .setData(_turnOffData).setOnUpdate((val) => ApplyIntensity(val)).id;
            }
        }
    }
}
