/*
 * Stores a god event's ticks, ids, god, state and timer in a fixed-layout Fusion network struct,
 * with each field starting on its own int word.
 */
using System.Runtime.InteropServices;
using Fusion;
using Bralezo.Scripts.Utils;
using Bralezo.Scripts.Utils.Network;

namespace Bralezo.Scripts.Gameplay.Rituals.GodEvents {
    [StructLayout(LayoutKind.Explicit, Size = UnityStructSize)]
    [NetworkStructWeaved(UnityStructSize / sizeof(int))]
    public struct RuntimeGodEventNetworkData : INetworkStruct
    {
        /// <summary>
        /// This is 8 int words, or 32 bytes. The ushort fields fill only 2 bytes of their words.
        /// </summary>
        private const int UnityStructSize = 8 * sizeof(int);

        [FieldOffset(0 * sizeof(int))]
        public int EventStartedTick;

        [FieldOffset(1 * sizeof(int))]
        public ushort EventId;
        
        [FieldOffset(2 * sizeof(int))]
        public Gods God;

        [FieldOffset(3 * sizeof(int))]
        public ushort EventConfigurationId;
        
        [FieldOffset(4 * sizeof(int))]
        public RuntimeGodEventState State;

        [FieldOffset(5 * sizeof(int))]
        public int StateStartedTick;

        /// <summary>
        /// Starts at byte 24, leaving 8 bytes to the end of the struct.
        /// </summary>
        [FieldOffset(6 * sizeof(int))]
        public NetworkTimer Timer;
    }
}
