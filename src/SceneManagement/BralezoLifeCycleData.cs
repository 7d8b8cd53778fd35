/*
 * Keeps project-wide lifecycle settings in one ScriptableObject asset and exposes them through
 * static properties that read from the singleton Instance. It holds a scene-to-int mapping, a text
 * for each Fusion shutdown reason, and the prefabs for the network runner, transition canvas and
 * loading screen.
 */
using GodspearP.BasicUtilities;
using GodspearP.SceneTransitions;
using Bralezo.Scripts.SceneManagement.LoadingScreen;
using UnityEngine;
using Fusion;

namespace Bralezo.Scripts.SceneManagement
{
    public class BralezoLifeCycleData : SingletonScriptableObject<BralezoLifeCycleData>
    {
        [SerializeField] private EnumDictionary<SceneName, int> _sceneIndeces = new EnumDictionary<SceneName, int>();

        [SerializeField] private EnumDictionary<ShutdownReason, string> _disconnectReasons =
            new EnumDictionary<ShutdownReason, string>();

        [SerializeField] private NetworkRunner _networkRunnerPrefab;
        [SerializeField] private TransitionManager _transitionCanvasPrefab;
        [SerializeField] private LoadingScreenPanel _loadingScreenPrefab;


        public static EnumDictionary<SceneName, int> SceneIndeces => Instance._sceneIndeces;
        /// <summary>
        /// Returns the prefab assigned in the inspector, not a running instance, even though the
        /// property is named NetworkRunner.
        /// </summary>
        public static NetworkRunner NetworkRunner => Instance._networkRunnerPrefab;

        public static TransitionManager TransitionCanvasPrefab => Instance._transitionCanvasPrefab;

        public static LoadingScreenPanel LoadingScreenPrefab => Instance._loadingScreenPrefab;
        public static EnumDictionary<ShutdownReason, string> DisconnectReasons => Instance._disconnectReasons;
    }
}
