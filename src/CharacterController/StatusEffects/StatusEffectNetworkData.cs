/*
 * Packs a status effect's resource id, tick timer and duration into a fixed-layout Fusion network
 * struct.
 */
using System.Runtime.InteropServices;
using Fusion;

namespace Bralezo.Scripts.CharacterController.StatusEffects {
    [NetworkStructWeaved(StructSize / sizeof(int))]
    [StructLayout(LayoutKind.Explicit, Size = StructSize)]
    internal struct StatusEffectNetworkData : INetworkStruct
    {
        /// <summary>
        /// This is 12 bytes, which the weave attribute divides by sizeof(int) to get 3 int words.
        /// </summary>
        private const int StructSize = 3 * sizeof(int);

        /// <summary>
        /// The ushort fills only the first 2 bytes of the first word.
        /// </summary>
        [FieldOffset(0)]
        public ushort StatusEffectResourceId;

        [FieldOffset(sizeof(int))]
        public TickTimer Timer;
        
        [FieldOffset(2 * sizeof(int))]
        public float Duration;
    }
}
