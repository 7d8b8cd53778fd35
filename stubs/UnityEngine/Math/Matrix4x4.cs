// Stand-in for UnityEngine's Matrix4x4 (working: TRS matrices and transforming points/vectors with them).
using System;

namespace UnityEngine
{
    /// <summary>
    /// Fields are declared row by row here, while Unity declares them column by column, so anything
    /// that depends on the struct's memory layout sees a different order.
    /// </summary>
    [Serializable]
    public struct Matrix4x4
    {
        // mRowColumn, as in Unity.
        public float m00, m01, m02, m03;
        public float m10, m11, m12, m13;
        public float m20, m21, m22, m23;
        public float m30, m31, m32, m33;

        public static Matrix4x4 identity => new Matrix4x4 { m00 = 1f, m11 = 1f, m22 = 1f, m33 = 1f };

        // Translation * rotation * scale.
        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            Vector3 right = q * new Vector3(s.x, 0f, 0f);
            Vector3 up = q * new Vector3(0f, s.y, 0f);
            Vector3 forward = q * new Vector3(0f, 0f, s.z);
            return new Matrix4x4
            {
                m00 = right.x, m01 = up.x, m02 = forward.x, m03 = pos.x,
                m10 = right.y, m11 = up.y, m12 = forward.y, m13 = pos.y,
                m20 = right.z, m21 = up.z, m22 = forward.z, m23 = pos.z,
                m33 = 1f
            };
        }

        public Vector3 MultiplyPoint3x4(Vector3 point)
        {
            return new Vector3(
                m00 * point.x + m01 * point.y + m02 * point.z + m03,
                m10 * point.x + m11 * point.y + m12 * point.z + m13,
                m20 * point.x + m21 * point.y + m22 * point.z + m23);
        }
    }
}
