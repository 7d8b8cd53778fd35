/*
 * Wraps a Color so the inspector shows an HDR color picker with alpha. It converts implicitly to
 * and from Color, so it works wherever a Color is expected.
 */
using System;
using UnityEngine;

namespace Bralezo.Scripts.Utils
{
    [Serializable]
    public struct HDRColor
    {
        [ColorUsage(true, true)]
#pragma warning disable 649
        public Color Value;
#pragma warning restore 649

        public HDRColor(Color value)
        {
            Value = value;
        }

        public static implicit operator Color(HDRColor hdrColor) => hdrColor.Value;

        public static implicit operator HDRColor(Color color) => new HDRColor(color);
    }
}
