/*
 * Moves a GameObject between its starting position and a configured target using LeanTween, with
 * either one shared tween setting or a separate setting per axis. A RectTransform moves by its
 * anchored position and any other object by its local position. InitialSetup must run before
 * anything else, because it picks the getter and setter delegates and records the original
 * position. Playback runs three value tweens, one per axis, and each writes only its own component
 * while reading the other two live. A serialization hook copies a legacy 2D target into the 3D
 * field.
 */
using System;
using GodspearP.GTween;
using GodspearP.TweeningAnimations;
using UnityEngine;
using UnityEngine.Serialization;

namespace Bralezo.Scripts.Utils.Tweening
{
    [Serializable]
    public class NetworkMoveTweenAnimation : BaseTweenAnimation, ISerializationCallbackReceiver
    {
        /// <summary>
        /// When left empty, this falls back to the caller in InitialSetup.
        /// </summary>
        [SerializeField] private GameObject _movingObject;
        // RESERVED FOR MIGRATION FROM 2D ONLY PACKAGE
        [Obsolete(
            "Used for backwards compatibility, but should be removed once we are sure all projects are updated from the 2d only package.",
            false)]
        [SerializeField]
        [HideInInspector]
        [FormerlySerializedAs("_movePosition")]
        private Vector2 _movePositionV2;

        [SerializeField] private Vector3 _movePosition;
        [Tooltip("Turning invert on means the object will start at the move positon and go to the original position")]
        [SerializeField] private bool _invertAnimation;

        [SerializeField] private bool _splitAxes = true;
        [SerializeField] private LeanTweenData _moveTween;
        [FormerlySerializedAs("_moveUpX")] [SerializeField] private LeanTweenData _moveX;
        [FormerlySerializedAs("_moveUpY")] [SerializeField] private LeanTweenData _moveY;
        [SerializeField] private LeanTweenData _moveZ;

        private int _moveTweenId;
        private int _moveXTweenId;
        private int _moveYTweenId;
        private int _moveZTweenId;

        private Vector3 _originalPosition;

        /// <summary>
        /// Assigned in InitialSetup; every other method invokes these delegates, so calling them
        /// before setup throws a NullReferenceException.
        /// </summary>
        private Func<Vector3> GetPosition;
        private Action<Vector3> SetPosition;

        public override float TotalAnimationTime
        {
            get
            {
                // With split axes, returns the longest axis duration. For example, X 0.5, Y 1.2
                // and Z 0.8 give 1.2.
                if (_splitAxes)
                {
                    var x = _moveX.MaxPossibleDuration;
                    var y = _moveY.MaxPossibleDuration;
                    var z = _moveZ.MaxPossibleDuration;

                    return Mathf.Max(x, y, z);
                }
                else
                {
                    return _moveTween.MaxPossibleDuration;
                }
            }
        }

        public override void InitialSetup(GameObject caller, MonoBehaviour callerScript)
        {
            if (_movingObject == null)
            {
                _movingObject = caller;
            }

            // The delegates must exist before the original position can be read.
            SetPositionFunctions();
            _originalPosition = GetPosition();
        }
        
        private void SetPositionFunctions()
        {
            if (_movingObject.TryGetComponent(out RectTransform rectTransform))
            {
                GetPosition = () => rectTransform.anchoredPosition;
                SetPosition = pos => rectTransform.anchoredPosition = pos;
            }
            else
            {
                var movingTransform = _movingObject.transform;
                GetPosition = () => movingTransform.localPosition;
                SetPosition = pos =>
                {
                    movingTransform.localPosition = pos;
                    // Writes the position locally right away, then again in a scheduled network
                    // update. A RectTransform write gets no such update.
                    TaskScheduler.ScheduleNetworkUpdate(() => movingTransform.localPosition = pos);
                };
            }
        }

        public override void PlayAnimation(bool isSilent = false, Action onComplete = null, int fps = 0)
        {
            // With invert on, the target is the original position, so the object travels from
            // wherever it is back to where it started.
            var invertTarget = _invertAnimation ? _originalPosition : _movePosition;

            // Stops any running tweens first, so two sets of tweens never write the same axis.
            Cancel();

            // Silent play jumps straight to the target and completes at once, without tweening.
            if (isSilent)
            {
                SetPosition(invertTarget);
                onComplete?.Invoke();
            }
            else
            {
                // Without split axes, all three tweens share _moveTween, so they use the same
                // duration and data.
                var x = _splitAxes ? _moveX : _moveTween;
                var y = _splitAxes ? _moveY : _moveTween;
                var z = _splitAxes ? _moveZ : _moveTween;

                // Each update rebuilds the vector from the current position, so the other two axes
                // keep the values their own tweens last wrote.
                _moveXTweenId = LeanTween.value(GetPosition().x, invertTarget.x, x.Duration).setData(x)
                    .SetCustomFPS(fps).setOnUpdate((float val) => SetPosition(new Vector3(val, GetPosition().y, GetPosition().z)))
                    .setOnComplete(() =>
                    {
                        // The completion callback runs only when none of the three stored tween
                        // ids is still tweening.
                        if (CheckTweensDone()) onComplete?.Invoke();
                    }).id;
                _moveYTweenId = LeanTween.value(GetPosition().y, invertTarget.y, y.Duration).setData(y)
                    .SetCustomFPS(fps).setOnUpdate((float val) => SetPosition(new Vector3(GetPosition().x, val, GetPosition().z)))
                    .setOnComplete(() =>
                    {
                        if (CheckTweensDone()) onComplete?.Invoke();
                    }).id;
                _moveZTweenId = LeanTween.value(GetPosition().z, invertTarget.z, z.Duration).setData(z)
                    .SetCustomFPS(fps).setOnUpdate((float val) => SetPosition(new Vector3(GetPosition().x, GetPosition().y, val)))
                    .setOnComplete(() =>
                    {
                        if (CheckTweensDone()) onComplete?.Invoke();
                    }).id;
            }
        }

        public override void Reset()
        {
            Cancel();
            // Puts the object at the animation's start point: the original position normally, or
            // the move target when inverted.
            SetPosition(_invertAnimation ? _movePosition : _originalPosition); 
        }

        public override void Cancel()
        {
            LeanTween.cancel(_moveXTweenId);
            LeanTween.cancel(_moveYTweenId);
            LeanTween.cancel(_moveZTweenId);
        }

        private bool CheckTweensDone()
        {
            return !LeanTween.isTweening(_moveXTweenId) && !LeanTween.isTweening(_moveYTweenId) && !LeanTween.isTweening(_moveZTweenId);
        }

        public void OnBeforeSerialize()
        {
            
        }

        public void OnAfterDeserialize()
        {
            // MIGRATION TO 3D POSITION
            if (_movePositionV2 != Vector2.zero)
            {
                // A non-zero legacy value is used: X and Y are copied, Z is kept, and the legacy
                // field is zeroed so the copy happens once. For example, legacy (3, 4) with Z 2
                // gives (3, 4, 2).
                _movePosition = new Vector3(_movePositionV2.x, _movePositionV2.y, _movePosition.z);
                _movePositionV2 = Vector2.zero;
            }
        }
    }
}
