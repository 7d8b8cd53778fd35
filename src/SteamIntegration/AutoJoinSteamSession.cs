/*
 * Forwards Steam join requests to the game while this component is enabled, passing each request's
 * Photon session name and region to the lifecycle manager's join call.
 */
using Bralezo.Scripts.SceneManagement;
using UnityEngine;

namespace Bralezo.Scripts.SteamIntegration
{
    public class AutoJoinSteamSession : MonoBehaviour
    {
        private void OnEnable()
        {
            SteamMultiplayerService.Instance.JoinGameRequested += OnSteamJoinGameRequested;
        }

        private void OnDisable()
        {
            SteamMultiplayerService.Instance.JoinGameRequested -= OnSteamJoinGameRequested;
        }

        private void OnSteamJoinGameRequested(SteamMultiplayerService.JoinInfo info)
        {
            BralezoLifeCycleManager.JoinGame(info.PhotonSession, info.PhotonRegion);
        }
    }
}
