/*
 * Static launch flags and a reconnect room name, shared across the whole process rather than held
 * per instance.
 */
using UnityEngine;

namespace Bralezo.Scripts.Utils.Network
{
    public class PlayModeScenarioFusionBootstrap : MonoBehaviour
    {
        public static bool DefaultStartHost;
        public static bool SinglePlayerMode;
        public static bool IsReconnect;
        public static bool AutoRejoin;
        public static string ReconnectRoomName;
    }
}
