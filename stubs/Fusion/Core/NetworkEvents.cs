// Stand-in for Photon Fusion's NetworkEvents and NetworkSceneManagerDefault (working: NetworkEvents, on the
// runner's object, turns the runner's callbacks into UnityEvents; the scene manager loads a network scene through
// the engine's SceneManager and tells the runner which scene it loaded).
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace Fusion
{
    public class NetworkEvents : MonoBehaviour, INetworkRunnerCallbacks
    {
        public UnityEvent<NetworkRunner, PlayerRef> PlayerJoined = new UnityEvent<NetworkRunner, PlayerRef>();
        public UnityEvent<NetworkRunner, PlayerRef> PlayerLeft = new UnityEvent<NetworkRunner, PlayerRef>();
        public UnityEvent<NetworkRunner, NetworkInput> OnInput = new UnityEvent<NetworkRunner, NetworkInput>();
        public UnityEvent<NetworkRunner, ShutdownReason> OnShutdown = new UnityEvent<NetworkRunner, ShutdownReason>();

        void INetworkRunnerCallbacks.OnPlayerJoined(NetworkRunner runner, PlayerRef player) => PlayerJoined?.Invoke(runner, player);

        void INetworkRunnerCallbacks.OnPlayerLeft(NetworkRunner runner, PlayerRef player) => PlayerLeft?.Invoke(runner, player);

        void INetworkRunnerCallbacks.OnInput(NetworkRunner runner, NetworkInput input) => OnInput?.Invoke(runner, input);

        void INetworkRunnerCallbacks.OnShutdown(NetworkRunner runner, ShutdownReason shutdownReason) => OnShutdown?.Invoke(runner, shutdownReason);
    }

    public class NetworkSceneManagerDefault : MonoBehaviour
    {
        /// <summary>
        /// Loads the scene (it is there on the next frame) and hands the loaded Scene to onLoaded.
        /// </summary>
        internal void Load(SceneRef sceneRef, LoadSceneMode mode, Action<Scene> onLoaded)
        {
            Scene loaded = default;
            UnityAction<Scene, LoadSceneMode> capture = (scene, _) => loaded = scene;
            SceneManager.sceneLoaded += capture;
            AsyncOperation operation = SceneManager.LoadSceneAsync(sceneRef.AsIndex, mode);

            // The engine raises sceneLoaded for a load just before it completes that load's operation, so the
            // last scene seen here is this one.
            operation.GetAwaiter().OnCompleted(() =>
            {
                SceneManager.sceneLoaded -= capture;
                onLoaded(loaded);
            });
        }
    }
}
