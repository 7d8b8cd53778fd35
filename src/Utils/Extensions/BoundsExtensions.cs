/*
 * Clamps only the X and Z of a position into a box, leaving Y as passed in.
 */
using UnityEngine;

namespace Bralezo.Scripts.Utils.Extensions
{
    public static class BoundsExtensions
    {
        public static Vector3 ClampPositionWithinXZ(this Bounds bounds, Vector3 newPosition)
        {
            // Example: with an X range of -5 to 5, an X of 7 comes back as 5.
            if (newPosition.x < bounds.min.x) newPosition.x = bounds.min.x;
            if (newPosition.x > bounds.max.x) newPosition.x = bounds.max.x;
            if (newPosition.z < bounds.min.z) newPosition.z = bounds.min.z;
            if (newPosition.z > bounds.max.z) newPosition.z = bounds.max.z;

            return newPosition;
        }
    }
}
