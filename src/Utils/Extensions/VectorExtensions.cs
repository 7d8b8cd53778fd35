using UnityEngine;

namespace Bralezo.Scripts.Utils.Extensions
{
    public static class VectorExtensions
    {
        public static bool IsInRange(this Vector3 position, Vector3 other, float range) => (position - other).sqrMagnitude <= range * range;

        public static bool IsNaN(this Quaternion rotation) =>
            float.IsNaN(rotation.x) || float.IsNaN(rotation.y) || float.IsNaN(rotation.z) || float.IsNaN(rotation.w);

        /// <summary>
        /// A quaternion of all zeros is no rotation at all, unlike the identity.
        /// </summary>
        public static bool IsZero(this Quaternion rotation) => rotation.x == 0 && rotation.y == 0 && rotation.z == 0 && rotation.w == 0;
    }
}
