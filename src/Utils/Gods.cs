/*
 * Identifies gods by single-bit byte values. Gods holds one god, while GodFlags uses the same bits
 * so that gods can be combined.
 */
using System;
using UnityEngine;

namespace Bralezo.Scripts.Utils
{
    public enum Gods : byte
    {
        None = 0,
        AllSeeingRibEye = 1,
        GoldenFreye = 2,
        GourdOnRamsEye = 4,
    }
    
    [Flags]
    public enum GodFlags : byte
    {
        None = 0,
        AllSeeingRibEye = 1,
        GoldenFreye = 2,
        GourdOnRamsEye = 4,
        /// <summary>
        /// AllGods is 1 | 2 | 4, which is 7.
        /// </summary>
        AllGods = AllSeeingRibEye | GoldenFreye | GourdOnRamsEye,
    }
}
