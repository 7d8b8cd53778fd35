// Stand-in for UnityEngine's Random (working: seeded xorshift128 generator, the same sequence every run).
using System;

namespace UnityEngine
{
    public static class Random
    {
        /// <summary>
        /// Unity seeds its generator randomly when the application starts, while this stub always
        /// starts from this fixed seed, so every run draws the same numbers.
        /// </summary>
        private const int DefaultSeed = 1;
        private static uint _x, _y, _z, _w;

        static Random()
        {
            InitState(DefaultSeed);
        }

        /// <summary>
        /// Restores the fixed startup seed, so the sequence begins again from its first number.
        /// </summary>
        internal static void Reset() => InitState(DefaultSeed);

        public static void InitState(int seed)
        {
            _x = (uint)seed;
            _y = _x * 1812433253u + 1u;
            _z = _y * 1812433253u + 1u;
            _w = _z * 1812433253u + 1u;
        }

        private static uint Next()
        {
            uint t = _x ^ (_x << 11);
            _x = _y;
            _y = _z;
            _z = _w;
            _w = _w ^ (_w >> 19) ^ t ^ (t >> 8);
            return _w;
        }

        // 0..1, both ends included.
        public static float value => (Next() & 0x7FFFFFu) / (float)0x7FFFFF;

        // min..max, both ends included.
        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (maxInclusive - minInclusive) * value;
        }

        // min..max-1; when max < min, a value in (max, min].
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive)
            {
                return (int)(minInclusive + Next() % (uint)((long)maxExclusive - minInclusive));
            }
            if (minInclusive > maxExclusive)
            {
                return (int)(minInclusive - Next() % (uint)((long)minInclusive - maxExclusive));
            }
            return minInclusive;
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                float angle = value * 2f * Mathf.PI;
                float radius = (float)Math.Sqrt(value);
                return new Vector2((float)Math.Cos(angle) * radius, (float)Math.Sin(angle) * radius);
            }
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                float z = value * 2f - 1f;
                float angle = value * 2f * Mathf.PI;
                float r = (float)Math.Sqrt(Math.Max(0f, 1f - z * z));
                return new Vector3((float)Math.Cos(angle) * r, (float)Math.Sin(angle) * r, z);
            }
        }

        // Uniform in the ball: a direction times the cube root of a uniform number.
        public static Vector3 insideUnitSphere => onUnitSphere * (float)Math.Pow(value, 1.0 / 3.0);
    }
}
