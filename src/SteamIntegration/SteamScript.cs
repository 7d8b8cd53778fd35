/*
 * When Steam is initialized at start, logs the user's Steam persona name as an error-level
 * message.
 */
using Steamworks;
using UnityEngine;

namespace Bralezo.Scripts.SteamIntegration
{
    public class SteamScript : MonoBehaviour
    {
        private void Start()
        {
            if (SteamManager.Initialized)
            {
                Debug.LogError(SteamFriends.GetPersonaName());
            }
        }
    }
}
