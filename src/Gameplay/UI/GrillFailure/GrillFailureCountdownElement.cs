/*
 * Plays one countdown popup: it sets the text, restarts the animation sequence (which reports
 * completion through onComplete), moves the popup from the centre toward a random offset and
 * scales it by how far the countdown has run.
 */
using System;
using GodspearP.BasicUtilities;
using GodspearP.GTween;
using GodspearP.TweeningAnimations;
using TMPro;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.UI.GrillFailure
{
    public class GrillFailureCountdownElement : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _countDownText;
        [SerializeField] private RectTransform _mover;
        [SerializeField] private RectTransform _scaler;
        [SerializeField] private AnimationSequence _countDownAnimation;
        [SerializeField] private Vector2 _minMaxMoveDistance;
        [SerializeField] private LeanTweenData _moveTweenData;
        [SerializeField] private AnimationCurve _scaleOverTime;

        private int _moveTweenId;

        private void Awake()
        {
            _countDownAnimation.InitialSetup(gameObject, this);
        }

        internal void Animate(string text, int currentSecond, int maxSeconds, Action onComplete)
        {
            _countDownText.text = text;
            _countDownAnimation.Reset();
            _countDownAnimation.Animate(onComplete);

            // A point inside the unit circle times a distance from the min/max range, so the
            // offset length never exceeds the max value.
            var moveDirection = UnityEngine.Random.insideUnitCircle * RandomnessExtentions.RandomFloatInBounds(_minMaxMoveDistance);
            _mover.localPosition = Vector3.zero;

            // Cancels the earlier move tween so a reused pooled element does not keep heading
            // toward an old offset.
            LeanTween.cancel(_moveTweenId);
            _moveTweenId = LeanTween.moveLocal(_mover.gameObject, moveDirection, _moveTweenData.Duration).setData(_moveTweenData).id;

            // Example: maxSeconds 10 and currentSecond 7 give 0.3, so the scale curve is read at
            // 0.3; the value grows toward 1 as the countdown nears zero.
            var normalizedSeconds = (maxSeconds - currentSecond) / (float)maxSeconds;
            _scaler.localScale = _scaleOverTime.Evaluate(normalizedSeconds) * Vector3.one;
        }
    }
}
