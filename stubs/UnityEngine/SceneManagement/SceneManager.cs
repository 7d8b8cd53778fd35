// Stand-in for UnityEngine.SceneManagement (working: scenes by build index. Scenes are not written, so a
// loaded scene holds only what its code or a test puts in it. Loading a scene destroys the objects that
// DontDestroyOnLoad did not keep, then raises sceneLoaded; an asynchronous load finishes on the next frame).
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        internal Scene(int handle, int buildIndex)
        {
            this.handle = handle;
            this.buildIndex = buildIndex;
        }

        public int handle { get; }

        public int buildIndex { get; }

        public GameObject[] GetRootGameObjects()
        {
            int sceneHandle = handle;
            return EngineLoop.GameObjects.Where(go => go.transform.parent == null && go.SceneHandle == sceneHandle).ToArray();
        }

        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;

        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;

        public override bool Equals(object other) => other is Scene scene && scene.handle == handle;

        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        internal const int DontDestroyOnLoadHandle = -1;

        private static readonly List<Scene> s_loaded = new List<Scene>();
        private static readonly List<(int BuildIndex, LoadSceneMode Mode, AsyncOperation Operation)> s_pending = new List<(int, LoadSceneMode, AsyncOperation)>();
        private static int s_nextHandle;
        private static Scene s_active;

        static SceneManager()
        {
            Reset();
        }

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => s_active;

        internal static Scene GetSceneByHandle(int handle) =>
            handle == DontDestroyOnLoadHandle ? new Scene(DontDestroyOnLoadHandle, -1) : s_loaded.FirstOrDefault(scene => scene.handle == handle);

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            // Any build index is queued and later loaded as a new scene; Unity reports an error
            // for an index that is not in the build settings and loads nothing.
            var operation = new AsyncOperation();
            s_pending.Add((sceneBuildIndex, mode, operation));
            return operation;
        }

        internal static void CompletePendingLoads()
        {
            List<(int BuildIndex, LoadSceneMode Mode, AsyncOperation Operation)> pending = s_pending.ToList();
            s_pending.Clear();
            foreach ((int buildIndex, LoadSceneMode mode, AsyncOperation operation) in pending)
            {
                Load(buildIndex, mode);
                operation.Complete();
            }
        }

        private static void Load(int buildIndex, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (GameObject root in EngineLoop.GameObjects.Where(go => go.transform.parent == null && go.SceneHandle != DontDestroyOnLoadHandle).ToList())
                {
                    EngineLoop.DestroyNow(root);
                }

                s_loaded.Clear();
            }

            var scene = new Scene(++s_nextHandle, buildIndex);
            s_loaded.Add(scene);
            if (mode == LoadSceneMode.Single)
            {
                s_active = scene;
            }

            sceneLoaded?.Invoke(scene, mode);
        }

        /// <summary>
        /// Back to a single loaded scene 0, the first scene (for tests).
        /// </summary>
        internal static void Reset()
        {
            s_loaded.Clear();
            s_pending.Clear();
            sceneLoaded = null;
            s_active = new Scene(++s_nextHandle, 0);
            s_loaded.Add(s_active);
        }
    }
}
