/*
 * Formats a screen resolution as width, "x", then height, for example 1920x1080.
 */
using UnityEngine;

namespace Bralezo.Scripts.Utils.Extensions
{
    public static class ResolutionExtensions
    {
        public static string ToPrettyString(this Resolution resolution) => $"{resolution.width}x{resolution.height}";
    }
}
