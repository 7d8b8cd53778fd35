// Stand-in for GodspearP.GTween's LeanTweenType and its easing curves (working: the standard easing equations).
using System;
using UnityEngine;

namespace GodspearP.GTween
{
    public enum LeanTweenType
    {
        linear,
        easeInQuad,
        easeOutQuad,
        easeInCubic,
        easeOutCubic,
        easeInQuint,
        easeOutSine,
        easeInOutSine,
        easeInExpo,
        easeOutExpo,
        easeInBack,
        easeOutBack,
        easeInOutBack,
        easeOutBounce,
        easeOutElastic,
        easeShake,
        animationCurve
    }

    internal static class Easing
    {
        private const float BackOvershoot = 1.70158f;

        /// <summary>
        /// Maps the time ratio t (0..1) to the value ratio (0 at the start, 1 at the end; some curves overshoot).
        /// </summary>
        public static float Evaluate(LeanTweenType type, AnimationCurve curve, float t)
        {
            switch (type)
            {
                case LeanTweenType.easeInQuad:
                    return t * t;
                case LeanTweenType.easeOutQuad:
                    return 1f - (1f - t) * (1f - t);
                case LeanTweenType.easeInCubic:
                    return t * t * t;
                case LeanTweenType.easeOutCubic:
                    return 1f - Pow(1f - t, 3f);
                case LeanTweenType.easeInQuint:
                    return Pow(t, 5f);
                case LeanTweenType.easeOutSine:
                    return (float)Math.Sin(t * Math.PI / 2);
                case LeanTweenType.easeInOutSine:
                    return (float)(-(Math.Cos(Math.PI * t) - 1) / 2);
                case LeanTweenType.easeInExpo:
                    return t <= 0f ? 0f : Pow(2f, 10f * t - 10f);
                case LeanTweenType.easeOutExpo:
                    return t >= 1f ? 1f : 1f - Pow(2f, -10f * t);
                case LeanTweenType.easeInBack:
                    return (BackOvershoot + 1f) * t * t * t - BackOvershoot * t * t;
                case LeanTweenType.easeOutBack:
                    return 1f + (BackOvershoot + 1f) * Pow(t - 1f, 3f) + BackOvershoot * Pow(t - 1f, 2f);
                case LeanTweenType.easeInOutBack:
                    return InOutBack(t);
                case LeanTweenType.easeOutBounce:
                    return OutBounce(t);
                case LeanTweenType.easeOutElastic:
                    return t <= 0f ? 0f : t >= 1f ? 1f : Pow(2f, -10f * t) * (float)Math.Sin((t * 10f - 0.75f) * (2 * Math.PI / 3)) + 1f;
                case LeanTweenType.easeShake:
                    // Swings out and back, dying down, and ends where it started.
                    return (1f - t) * (float)Math.Sin(t * Math.PI * 4);
                case LeanTweenType.animationCurve:
                    return curve != null && curve.length > 0 ? curve.Evaluate(t) : t;
                default:
                    return t;
            }
        }

        private static float Pow(float value, float power) => (float)Math.Pow(value, power);

        private static float InOutBack(float t)
        {
            const float overshoot = BackOvershoot * 1.525f;
            return t < 0.5f
                ? Pow(2f * t, 2f) * ((overshoot + 1f) * 2f * t - overshoot) / 2f
                : (Pow(2f * t - 2f, 2f) * ((overshoot + 1f) * (t * 2f - 2f) + overshoot) + 2f) / 2f;
        }

        private static float OutBounce(float t)
        {
            const float n = 7.5625f;
            const float d = 2.75f;
            if (t < 1f / d)
            {
                return n * t * t;
            }

            if (t < 2f / d)
            {
                t -= 1.5f / d;
                return n * t * t + 0.75f;
            }

            if (t < 2.5f / d)
            {
                t -= 2.25f / d;
                return n * t * t + 0.9375f;
            }

            t -= 2.625f / d;
            return n * t * t + 0.984375f;
        }
    }
}
