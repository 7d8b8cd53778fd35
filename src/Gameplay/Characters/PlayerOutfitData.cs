/*
 * Stores four player outfit colours back to back in a fixed-layout Fusion network struct.
 */
using System;
using System.Runtime.InteropServices;
using Fusion;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters {
    [Serializable]
    [StructLayout(LayoutKind.Explicit, Size = StructSize)]
    [NetworkStructWeaved(StructSize / sizeof(int))]
    public struct PlayerOutfitData : INetworkStruct
    {
        private const int ColorSize = (sizeof(float) * 4);
        /// <summary>
        /// Each Color is four floats, so 16 bytes. The struct is therefore 64 bytes, which is 16
        /// int words for the weave attribute, and each colour starts at the next 16-byte offset.
        /// </summary>
        private const int StructSize = ColorSize * 4;

        [FieldOffset(0)]
        public Color RobeColor;

        [FieldOffset(ColorSize)]
        public Color PrimaryColor;

		[FieldOffset(ColorSize*2)]
		public Color AccentColor;

		[FieldOffset(ColorSize*3)]
		public Color SkinColor;
	}
}
