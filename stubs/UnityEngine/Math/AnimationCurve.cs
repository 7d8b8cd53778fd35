// Stand-in for UnityEngine's AnimationCurve and Keyframe (working: Hermite evaluation between keys, clamped outside them).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        // A field (a property in Unity) so a loader can set it by name; keys must be in time order.
        public Keyframe[] keys;

        public AnimationCurve()
        {
            keys = new Keyframe[0];
        }

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = (Keyframe[])keys.Clone();
            Array.Sort(this.keys, (a, b) => a.time.CompareTo(b.time));
        }

        public int length => keys == null ? 0 : keys.Length;

        public float Evaluate(float time)
        {
            int count = length;
            if (count == 0)
            {
                return 0f;
            }
            if (time <= keys[0].time)
            {
                return keys[0].value;
            }
            if (time >= keys[count - 1].time)
            {
                return keys[count - 1].value;
            }
            int i = 1;
            while (keys[i].time < time)
            {
                i++;
            }
            Keyframe k0 = keys[i - 1];
            Keyframe k1 = keys[i];
            float dt = k1.time - k0.time;
            if (dt <= 0f)
            {
                return k1.value;
            }
            // An infinite tangent makes a step.
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
            {
                return k0.value;
            }
            float s = (time - k0.time) / dt;
            float s2 = s * s;
            float s3 = s2 * s;
            return (2f * s3 - 3f * s2 + 1f) * k0.value
                + (s3 - 2f * s2 + s) * k0.outTangent * dt
                + (-2f * s3 + 3f * s2) * k1.value
                + (s3 - s2) * k1.inTangent * dt;
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            // When timeStart equals timeEnd, this stub still builds two keys with flat tangents,
            // unlike Unity, which returns a curve with a single key at the start.
            float tangent = timeEnd != timeStart ? (valueEnd - valueStart) / (timeEnd - timeStart) : 0f;
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
        }

        // Flat tangents at both ends: a smooth step from start to end.
        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            // Equal start and end times still give two keys here, unlike Unity, which returns a
            // curve with a single key at the start.
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
        }
    }
}
