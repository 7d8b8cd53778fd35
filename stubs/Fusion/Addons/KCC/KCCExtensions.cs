// Stand-in for the KCC addon's math extensions (working: a value is almost zero within the tolerance, 0.01 by default).
using UnityEngine;

namespace Fusion.Addons.KCC
{
    public static class KCCExtensions
    {
        public static bool IsAlmostZero(this float value, float tolerance = 0.01f) => value < tolerance && value > -tolerance;

        public static bool IsAlmostZero(this Vector2 vector, float tolerance = 0.01f) => vector.x.IsAlmostZero(tolerance) && vector.y.IsAlmostZero(tolerance);
    }
}
