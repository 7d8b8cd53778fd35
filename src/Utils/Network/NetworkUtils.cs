/*
 * Finds the first Fusion NetworkRunner instance that is running. It returns false, with a null
 * runner, when none is running.
 */
using System.Linq;
using Fusion;
using UnityEngine;

namespace Bralezo.Scripts.Utils.Network
{
    public static class NetworkUtils
    {
        public static bool TryGetActiveRunner(out NetworkRunner runner)
        {
            runner = NetworkRunner.Instances.FirstOrDefault(item => item.IsRunning);
            return runner != null;
        }
    }
}
