// Stand-in for GodspearP.GTween's LTDescr (working: one running tween; its fluent setters, and the stepping
// that applies the eased value each frame, loops, and calls back).
using System;
using UnityEngine;

namespace GodspearP.GTween
{
    public class LTDescr
    {
        internal enum Kind
        {
            Value,
            MoveLocal,
            MoveLocalY,
            Scale,
            ScaleX,
            ScaleY,
            RotateLocal,
            RotateAroundLocal,
            AlphaCanvas,
            DelayedCall
        }

        private enum LoopType
        {
            None,
            Clamp,
            PingPong
        }

        private static int s_nextId;

        private readonly Kind _kind;
        private readonly float _time;
        private Vector3 _from;
        private Vector3 _to;
        private Vector3 _axis;
        private Quaternion _startRotation;
        private float _delay;
        private float _passed;
        private bool _started;
        private LeanTweenType _ease = LeanTweenType.linear;
        private AnimationCurve _curve;
        private LoopType _loopType;
        private int _loopCount;
        private bool _reversed;
        private int _customFps;
        private float _sinceApply;
        private Action<float> _onUpdate;
        private Action _onComplete;

        internal LTDescr(Kind kind, GameObject target, Vector3 from, Vector3 to, float time)
        {
            Id = ++s_nextId;
            _kind = kind;
            Target = target;
            HasTarget = !ReferenceEquals(target, null);
            _from = from;
            _to = to;
            _time = time;
        }

        internal int Id { get; }

        internal GameObject Target { get; }

        internal bool HasTarget { get; }

        internal CanvasGroup CanvasGroup { get; set; }

        internal bool IgnoreTimeScale { get; private set; }

        internal bool Removed { get; set; }

        internal Action OnComplete => _onComplete;

        public int id => Id;

        public int uniqueId => Id;

        public LTDescr setData(LeanTweenData data)
        {
            if (data == null)
            {
                return this;
            }

            if (data.EaseType == LeanTweenType.animationCurve)
            {
                setEase(data.AnimationCurve);
            }
            else
            {
                setEase(data.EaseType);
            }

            if (data.Delay > 0f)
            {
                setDelay(data.Delay);
            }

            return this;
        }

        /// <summary>
        /// Applies the value at most fps times a second (0: every frame); the end value is always applied.
        /// </summary>
        public LTDescr SetCustomFPS(int fps)
        {
            _customFps = Math.Max(0, fps);
            return this;
        }

        public LTDescr setDelay(float delay)
        {
            _delay = delay;
            return this;
        }

        public LTDescr setEase(LeanTweenType easeType)
        {
            _ease = easeType;
            return this;
        }

        public LTDescr setEase(AnimationCurve easeCurve)
        {
            _ease = LeanTweenType.animationCurve;
            _curve = easeCurve;
            return this;
        }

        public LTDescr setEaseInBack() => setEase(LeanTweenType.easeInBack);

        public LTDescr setEaseInCubic() => setEase(LeanTweenType.easeInCubic);

        public LTDescr setEaseInExpo() => setEase(LeanTweenType.easeInExpo);

        public LTDescr setEaseInOutBack() => setEase(LeanTweenType.easeInOutBack);

        public LTDescr setEaseInOutSine() => setEase(LeanTweenType.easeInOutSine);

        public LTDescr setEaseInQuad() => setEase(LeanTweenType.easeInQuad);

        public LTDescr setEaseOutBack() => setEase(LeanTweenType.easeOutBack);

        public LTDescr setEaseOutBounce() => setEase(LeanTweenType.easeOutBounce);

        public LTDescr setEaseOutCubic() => setEase(LeanTweenType.easeOutCubic);

        public LTDescr setEaseOutElastic() => setEase(LeanTweenType.easeOutElastic);

        public LTDescr setEaseOutExpo() => setEase(LeanTweenType.easeOutExpo);

        public LTDescr setEaseOutQuad() => setEase(LeanTweenType.easeOutQuad);

        public LTDescr setEaseOutSine() => setEase(LeanTweenType.easeOutSine);

        public LTDescr setEaseShake() => setEase(LeanTweenType.easeShake);

        public LTDescr setIgnoreTimeScale(bool useUnScaledTime)
        {
            IgnoreTimeScale = useUnScaledTime;
            return this;
        }

        /// <summary>
        /// Restarts from the start each time it reaches the end, forever (until cancelled).
        /// </summary>
        public LTDescr setLoopClamp()
        {
            _loopType = LoopType.Clamp;
            _loopCount = -1;
            return this;
        }

        /// <summary>
        /// Goes back and forth forever (until cancelled).
        /// </summary>
        public LTDescr setLoopPingPong() => setLoopPingPong(-1);

        /// <summary>
        /// Goes there and back the given number of times, then completes at the start value; -1 loops forever.
        /// </summary>
        public LTDescr setLoopPingPong(int loops)
        {
            _loopType = LoopType.PingPong;
            _loopCount = loops < 0 ? -1 : loops * 2;
            return this;
        }

        public LTDescr setOnComplete(Action onComplete)
        {
            _onComplete = onComplete;
            return this;
        }

        public LTDescr setOnUpdate(Action<float> onUpdate)
        {
            _onUpdate = onUpdate;
            return this;
        }

        /// <summary>
        /// Advances the tween by the frame's time; returns true when it has finished (its onComplete is then due).
        /// </summary>
        internal bool Step(float deltaTime)
        {
            if (_delay > 0f)
            {
                _delay -= deltaTime;
                if (_delay > 0f)
                {
                    return false;
                }

                deltaTime = -_delay;
                _delay = 0f;
            }

            if (!_started)
            {
                _started = true;
                Begin();
            }

            _passed += deltaTime;
            _sinceApply += deltaTime;
            if (_time <= 0f || _passed >= _time)
            {
                if (_loopType == LoopType.None || _loopCount == 0 || _time <= 0f)
                {
                    Apply(_reversed ? 0f : 1f, true);
                    return true;
                }

                // The end of a leg: a clamp loop starts over, a ping-pong turns round.
                Apply(_reversed ? 0f : 1f, true);
                _passed -= _time;
                if (_loopType == LoopType.PingPong)
                {
                    _reversed = !_reversed;
                }

                if (_loopCount > 0 && --_loopCount == 0)
                {
                    return true;
                }

                return false;
            }

            float ratio = _passed / _time;
            Apply(_reversed ? 1f - ratio : ratio, false);
            return false;
        }

        /// <summary>
        /// Reads the starting values once the delay is over, as the tween starts.
        /// </summary>
        private void Begin()
        {
            Transform transform = HasTarget && Target != null ? Target.transform : null;
            switch (_kind)
            {
                case Kind.MoveLocal:
                    _from = transform.localPosition;
                    break;
                case Kind.MoveLocalY:
                    _from = new Vector3(transform.localPosition.y, 0f, 0f);
                    break;
                case Kind.Scale:
                    _from = transform.localScale;
                    break;
                case Kind.ScaleX:
                    _from = new Vector3(transform.localScale.x, 0f, 0f);
                    break;
                case Kind.ScaleY:
                    _from = new Vector3(transform.localScale.y, 0f, 0f);
                    break;
                case Kind.RotateLocal:
                    _from = transform.localEulerAngles;
                    _to = new Vector3(ClosestAngle(_from.x, _to.x), ClosestAngle(_from.y, _to.y), ClosestAngle(_from.z, _to.z));
                    break;
                case Kind.RotateAroundLocal:
                    _startRotation = transform.localRotation;
                    break;
                case Kind.AlphaCanvas:
                    _from = new Vector3(CanvasGroup.alpha, 0f, 0f);
                    break;
            }
        }

        internal void SetAxis(Vector3 axis) => _axis = axis;

        private void Apply(float ratio, bool final)
        {
            if (!final && _customFps > 0 && _sinceApply < 1f / _customFps)
            {
                return;
            }

            _sinceApply = 0f;
            float eased = Easing.Evaluate(_ease, _curve, ratio);
            float value = eased;
            Transform transform = HasTarget && Target != null ? Target.transform : null;
            switch (_kind)
            {
                case Kind.Value:
                    value = Lerp(_from.x, _to.x, eased);
                    break;
                case Kind.MoveLocal:
                    transform.localPosition = Vector3.LerpUnclamped(_from, _to, eased);
                    break;
                case Kind.MoveLocalY:
                    Vector3 position = transform.localPosition;
                    transform.localPosition = new Vector3(position.x, Lerp(_from.x, _to.x, eased), position.z);
                    break;
                case Kind.Scale:
                    transform.localScale = Vector3.LerpUnclamped(_from, _to, eased);
                    break;
                case Kind.ScaleX:
                    Vector3 scaleX = transform.localScale;
                    transform.localScale = new Vector3(Lerp(_from.x, _to.x, eased), scaleX.y, scaleX.z);
                    break;
                case Kind.ScaleY:
                    Vector3 scaleY = transform.localScale;
                    transform.localScale = new Vector3(scaleY.x, Lerp(_from.x, _to.x, eased), scaleY.z);
                    break;
                case Kind.RotateLocal:
                    transform.localEulerAngles = Vector3.LerpUnclamped(_from, _to, eased);
                    break;
                case Kind.RotateAroundLocal:
                    // _to.x holds the angle to add, in degrees.
                    transform.localRotation = _startRotation * Quaternion.AngleAxis(_to.x * eased, _axis);
                    break;
                case Kind.AlphaCanvas:
                    CanvasGroup.alpha = Lerp(_from.x, _to.x, eased);
                    break;
                case Kind.DelayedCall:
                    return;
            }

            _onUpdate?.Invoke(value);
        }

        private static float Lerp(float from, float to, float t) => from + (to - from) * t;

        /// <summary>
        /// The target angle moved by whole turns to lie within 180 degrees of the start, so the turn is the short way.
        /// </summary>
        private static float ClosestAngle(float from, float to)
        {
            float difference = (to - from) % 360f;
            if (difference > 180f)
            {
                difference -= 360f;
            }
            else if (difference < -180f)
            {
                difference += 360f;
            }

            return from + difference;
        }
    }
}
