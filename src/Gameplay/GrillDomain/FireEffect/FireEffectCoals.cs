/*
 * Sinks a coals object by an offset from its starting local position to show the fire off, and
 * raises it back to show it on. The move is either tweened or set instantly. The start position is
 * captured once, in Awake or on the first TurnOnOff if that runs earlier, so every move is
 * relative to that fixed point.
 */
using GodspearP.GTween;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.GrillDomain.FireEffect
{
    public class FireEffectCoals : MonoBehaviour, IFireEffectComponent
    {
        [SerializeField] private LeanTweenData _moveUpTween;
        [SerializeField] private LeanTweenData _moveDownTween;
        [SerializeField] private Vector3 _moveDownOffset;

        private int _onOffTweenId;
        private Vector3 _originalPosition;
        private bool _originalPositionSet;

        private void Awake() 
        {
            SetOriginalPosition();
        }

        /// <summary>
        /// Coals react only to on/off, not to fuel level.
        /// </summary>
        public void SetBrightness(float intensity) { }

        public void TurnOnOff(bool isOn, bool isSilent)
        {
            SetOriginalPosition();

            var targetPosition = isOn ? _originalPosition : _originalPosition + _moveDownOffset;
            // Cancelling first keeps an up tween and a down tween from driving the position at the
            // same time.
            LeanTween.cancel(_onOffTweenId);
            if (isSilent)
            {
                transform.localPosition = targetPosition;
                return;
            }

            var tweenData =  isOn ? _moveUpTween : _moveDownTween;
            _onOffTweenId = LeanTween.moveLocal(gameObject, targetPosition, tweenData.Duration).setData(tweenData).id;
        }

        private void SetOriginalPosition()
        {
            if (_originalPositionSet)
            {
                return;
            }

            _originalPosition = transform.localPosition;
            _originalPositionSet = true;
        }
    }
}
