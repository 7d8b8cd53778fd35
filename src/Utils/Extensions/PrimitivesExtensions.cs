namespace Bralezo.Scripts.Utils.Extensions
{
    public static class PrimitivesExtensions
    {
        /// <summary>
        /// Unchecked int math wraps, and 50000 squared already exceeds int.MaxValue.
        /// </summary>
        public static int Sqrd(this int value) => value * value;
        public static float Sqrd(this float value) => value * value;

        public static bool IsAlmostZero(this float value, float tolerance = 0.00001f) => value >= -tolerance && value <= tolerance;
    }
}
