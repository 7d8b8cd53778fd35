/*
 * Gates recording helpers on the current build settings: tools are available only when those
 * settings exist and enable the console, and otherwise EnsureAvailable throws
 * InvalidOperationException.
 */
using System;
using Bralezo.Scripts.Utils;

namespace Bralezo.Scripts.Trailer
{
    public static class RecordingTools
    {
        public static bool IsAvailable => BuildSettings.Current != null && BuildSettings.Current.EnableQuantumConsole;

        public static void EnsureAvailable()
        {
            if (!IsAvailable)
            {
                throw new InvalidOperationException("Recording tools require Quantum Console to be enabled in the build settings.");
            }
        }
    }
}
