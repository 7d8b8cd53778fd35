/*
 * Forces the UI layout of a rect transform to rebuild now, not on the next pass.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Bralezo.Scripts.Utils.Extensions
{
    public static class RectTransformExtensions
    {
        public static void RebuildLayoutImmediate(this RectTransform rectTransform)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
        }

    }
}
