// Stand-in for Steamworks.NET's SteamManager script (global namespace; plain: Steam is never initialised).
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    public static bool Initialized => false;
}
