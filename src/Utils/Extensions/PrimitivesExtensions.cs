/*
 * Squares an int or float by multiplying it by itself.
 */
namespace Bralezo.Scripts.Utils.Extensions
{
    public static class PrimitivesExtensions
    {
        public static int Sqrd(this int value) => value * value;
        public static float Sqrd(this float value) => value * value;
    }
}
