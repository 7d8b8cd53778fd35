// Stand-in for the small GodspearP.BasicUtilities types src names: the Log<T> channel (src only aliases it), the
// RequireInterface inspector attribute (only marks a field), Utils.GetUShortCollection (working: every ushort) and
// the GameObject layer-mask test (working).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GodspearP.BasicUtilities
{
    public static class Log<T>
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RequireInterfaceAttribute : PropertyAttribute
    {
        public RequireInterfaceAttribute(Type requiredType)
        {
            RequiredType = requiredType;
        }

        public Type RequiredType { get; }
    }

    public static class GameObjectExtensions
    {
        public static bool IsInLayerMask(this GameObject gameObject, LayerMask layerMask) => ((int)layerMask & (1 << gameObject.layer)) != 0;
    }

    public static class Utils
    {
        /// <summary>
        /// Every ushort value, from 0 to 65535, in order.
        /// </summary>
        public static IEnumerable<ushort> GetUShortCollection()
        {
            for (int value = ushort.MinValue; value <= ushort.MaxValue; value++)
            {
                yield return (ushort)value;
            }
        }
    }
}

namespace GodspearP.BasicUtilities.Collections
{
    // Imported by src; no type of it is used.
    internal static class NamespacePlaceholder
    {
    }
}

namespace GodspearP.BasicUtilities.Logging
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace GodspearP.Logging.Logs
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace GodspearP.ManageMyPackages.Runtime
{
    internal static class NamespacePlaceholder
    {
    }
}
