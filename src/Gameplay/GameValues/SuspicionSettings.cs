/*
 * Bit flags for suspicion options; only sprinting is defined, as bit 0.
 */
using System;
namespace Bralezo.Scripts.Gameplay.GameValues {
    [Flags]
    public enum SuspicionSettings
    {
        None = 0,
        SprintingSuspicious = 1 << 0
    }
}
