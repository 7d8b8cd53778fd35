// Stand-in for Photon Fusion's NetworkRunner (working: runs the session in this process, driven by the player
// loop. Single and Host start at once with state authority here; a Client join succeeds only for a session of
// that name hosted in this process and joins it as another player of the same simulation, else it fails with
// GameNotFound. Input authority is this machine's: a runner that stands for another machine (a test's) polls no
// device here and its player has no input authority here. Ticks at 60 Hz in EngineLoop.BeforeUpdate: input,
// IBeforeTick, FixedUpdateNetwork, IAfterTick; in EngineLoop.AfterLateUpdate: [OnChangedRender] calls, Render,
// IAfterUpdate. Spawn/Despawn, scene objects, LoadScene, player objects, Shutdown with its callbacks).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Fusion
{
    public delegate void OnBeforeSpawned(NetworkRunner runner, NetworkObject obj);

    /// <summary>
    /// The runner's callbacks; components of the runner's object that implement it (NetworkEvents) are added
    /// when the game starts.
    /// </summary>
    public interface INetworkRunnerCallbacks
    {
        /// <summary>
        /// Fusion's callback interface has many more members, such as connection, session-list and
        /// scene-load callbacks; this one has only these four, so the runner raises only joins,
        /// leaves, input and shutdown.
        /// </summary>
        void OnPlayerJoined(NetworkRunner runner, PlayerRef player);

        void OnPlayerLeft(NetworkRunner runner, PlayerRef player);

        void OnInput(NetworkRunner runner, NetworkInput input);

        void OnShutdown(NetworkRunner runner, ShutdownReason shutdownReason);
    }

    /// <summary>
    /// Called on simulation behaviours after each tick's FixedUpdateNetwork.
    /// </summary>
    public interface IAfterTick
    {
        void AfterTick();
    }

    public class NetworkRunner : MonoBehaviour
    {
        private const int TicksPerSecond = 60;
        private const int MaxTicksPerFrame = 5;

        private static readonly List<NetworkRunner> s_instances = new List<NetworkRunner>();
        private static readonly Dictionary<string, NetworkRunner> s_hosted = new Dictionary<string, NetworkRunner>();
        private static readonly Dictionary<Type, int> s_executionOrders = new Dictionary<Type, int>();

        private enum RunnerState
        {
            NotStarted,
            Running,
            Shutdown
        }

        private RunnerState _state;
        private bool _simulating;
        private NetworkRunner _host;
        private NetworkSceneManagerDefault _sceneManager;
        private readonly List<NetworkRunner> _clients = new List<NetworkRunner>();
        private readonly List<PlayerRef> _players = new List<PlayerRef>();
        private readonly Dictionary<PlayerRef, NetworkObject> _playerObjects = new Dictionary<PlayerRef, NetworkObject>();
        private readonly Dictionary<uint, NetworkObject> _objects = new Dictionary<uint, NetworkObject>();
        private readonly List<SimulationBehaviour> _simulation = new List<SimulationBehaviour>();
        private readonly List<INetworkRunnerCallbacks> _callbacks = new List<INetworkRunnerCallbacks>();
        private readonly Dictionary<PlayerRef, object> _inputs = new Dictionary<PlayerRef, object>();
        private readonly HashSet<NetworkObject> _notSimulated = new HashSet<NetworkObject>();
        private SimulationBehaviour[] _sorted;
        private uint _nextObjectId;
        private int _nextPlayerId;
        private int _tick;
        private float _accumulator;

        /// <summary>
        /// What GetAvailableRegions reports; there are no Photon servers here, so none unless a test sets some.
        /// </summary>
        internal static readonly List<RegionInfo> AvailableRegions = new List<RegionInfo>();

        /// <summary>
        /// Sessions that players in other processes host, so a Host start under one of their names finds it taken;
        /// none unless a test sets some.
        /// </summary>
        internal static readonly HashSet<string> HostedElsewhere = new HashSet<string>();

        public static List<NetworkRunner> Instances => s_instances;

        /// <summary>
        /// The runner whose peer makes the calls of the moment (a test acting as a client); null: each object's own.
        /// </summary>
        internal static NetworkRunner Acting;

        /// <summary>
        /// This runner stands for a peer on another machine (a test's): it takes no input from this machine's
        /// devices and its player has no input authority here.
        /// </summary>
        internal bool OnAnotherMachine { get; set; }

        public GameMode GameMode { get; private set; }

        public SessionInfo SessionInfo { get; private set; }

        public PlayerRef LocalPlayer { get; private set; }

        public bool IsRunning => _state == RunnerState.Running;

        public bool IsShutdown => _state == RunnerState.Shutdown;

        public bool IsInSession => IsRunning;

        public bool IsServer => IsRunning && _host == null && (GameMode == GameMode.Single || GameMode == GameMode.Host);

        /// <summary>
        /// Any running Shared-mode runner counts here, unlike Fusion, where only the session's
        /// master client does; StartGame here never starts a Shared session, so in practice this is
        /// false.
        /// </summary>
        public bool IsSharedModeMasterClient => IsRunning && GameMode == GameMode.Shared;

        public bool IsSceneAuthority => IsServer;

        /// <summary>
        /// There is no prediction here: every tick is a forward one and none is simulated again.
        /// </summary>
        public bool IsForward => IsRunning;

        public bool IsResimulation => false;

        /// <summary>
        /// Fixed at 60 here, unlike Fusion, which takes the tick rate from the project's network
        /// config.
        /// </summary>
        public int TickRate => TicksPerSecond;

        public float DeltaTime => 1f / TicksPerSecond;

        public Tick Tick => Session._tick;

        public IEnumerable<PlayerRef> ActivePlayers => Session._players.ToArray();

        /// <summary>
        /// The runner that runs the simulation: this one, or for a client the host it joined.
        /// </summary>
        private NetworkRunner Session => _host ?? this;

        private void Awake()
        {
            s_instances.Add(this);
        }

        private void OnDestroy()
        {
            s_instances.Remove(this);
            if (_state == RunnerState.Running)
            {
                // Destroyed while running (a test's reset): let go of the session without calling anyone.
                StopQuietly();
            }
        }

        #region Start and shutdown

        public Task<StartGameResult> StartGame(StartGameArgs args)
        {
            var completion = new TaskCompletionSource<StartGameResult>();
            if (_state != RunnerState.NotStarted)
            {
                CompleteLater(() => completion.TrySetResult(new StartGameResult(ShutdownReason.AlreadyRunning, "This runner was already started.")));
                return completion.Task;
            }

            RpcDispatch.PatchOnce();
            string name = string.IsNullOrEmpty(args.SessionName) ? Guid.NewGuid().ToString("N") : args.SessionName;
            AddOwnCallbacks();
            switch (args.GameMode)
            {
                case GameMode.Single:
                case GameMode.Host:
                    if (args.GameMode == GameMode.Host && (s_hosted.TryGetValue(name, out NetworkRunner existing) && existing.IsRunning || HostedElsewhere.Contains(name)))
                    {
                        Fail(completion, ShutdownReason.GameIdAlreadyExists, $"A session named '{name}' is already hosted.");
                        return completion.Task;
                    }

                    StartSession(args, name, completion);
                    break;
                case GameMode.Client:
                    if (!s_hosted.TryGetValue(name, out NetworkRunner host) || !host.IsRunning || !host._simulating)
                    {
                        Fail(completion, ShutdownReason.GameNotFound, $"No session named '{name}' is hosted here.");
                        return completion.Task;
                    }

                    JoinSession(host, completion);
                    break;
                // Shared, Server and Fusion's other modes, such as AutoHostOrClient, fail here
                // with ShutdownReason.Error, while Fusion runs them.
                default:
                    Fail(completion, ShutdownReason.Error, $"Game mode {args.GameMode} is not run here.");
                    break;
            }

            return completion.Task;
        }

        private void StartSession(StartGameArgs args, string name, TaskCompletionSource<StartGameResult> completion)
        {
            GameMode = args.GameMode;
            string region = args.CustomPhotonAppSettings?.FixedRegion ?? Photon.Realtime.PhotonAppSettings.Global.AppSettings.FixedRegion ?? "";
            SessionInfo = new SessionInfo(name, region);
            _state = RunnerState.Running;
            if (GameMode == GameMode.Host)
            {
                s_hosted[name] = this;
            }

            KeepAcrossScenes();
            foreach (SimulationBehaviour behaviour in GetComponentsInChildren<SimulationBehaviour>(true))
            {
                Register(behaviour, this);
            }

            LocalPlayer = AllocatePlayer();
            EngineLoop.BeforeUpdate += OnBeforeUpdate;
            EngineLoop.AfterLateUpdate += OnAfterLateUpdate;
            _sceneManager = args.SceneManager != null ? args.SceneManager : GetComponent<NetworkSceneManagerDefault>() ?? gameObject.AddComponent<NetworkSceneManagerDefault>();

            void Started()
            {
                if (!IsRunning)
                {
                    CompleteLater(() => completion.TrySetResult(new StartGameResult(ShutdownReason.Error, "The runner shut down while starting.")));
                    return;
                }

                _simulating = true;
                AddPlayer(LocalPlayer);
                CompleteLater(() => completion.TrySetResult(new StartGameResult(ShutdownReason.Ok)));
            }

            if (args.Scene.IsValid)
            {
                _sceneManager.Load(args.Scene, LoadSceneMode.Single, scene =>
                {
                    OnSceneLoaded(scene, args.Scene);
                    Started();
                });
            }
            else
            {
                // No scene to load: the objects of the scene that is open now are the scene's objects.
                OnSceneLoaded(SceneManager.GetActiveScene(), SceneRef.FromIndex(SceneManager.GetActiveScene().buildIndex));
                Started();
            }
        }

        private void JoinSession(NetworkRunner host, TaskCompletionSource<StartGameResult> completion)
        {
            _host = host;
            GameMode = GameMode.Client;
            SessionInfo = host.SessionInfo;
            _state = RunnerState.Running;
            KeepAcrossScenes();

            // The client's view shares the host's objects; its own simulation behaviours are not run (in one
            // process they would stand in for the host's, e.g. the game's singletons).
            LocalPlayer = host.AllocatePlayer();
            host._clients.Add(this);
            host.AddPlayer(LocalPlayer);
            CompleteLater(() => completion.TrySetResult(new StartGameResult(ShutdownReason.Ok)));
        }

        private void Fail(TaskCompletionSource<StartGameResult> completion, ShutdownReason reason, string message)
        {
            _state = RunnerState.Shutdown;
            RaiseCallbacks(c => c.OnShutdown(this, reason));
            Destroy(gameObject);
            CompleteLater(() => completion.TrySetResult(new StartGameResult(reason, message)));
        }

        public Task Shutdown(bool destroyGameObject = true, ShutdownReason shutdownReason = ShutdownReason.Ok)
        {
            if (_state == RunnerState.Running)
            {
                ShutdownNow(shutdownReason, destroyGameObject);
            }

            // The shutdown has already happened when this returns and the task is already
            // complete, unlike Fusion, whose task completes only once the runner has finished
            // shutting down; a runner that is not running is left alone and still gets a completed
            // task.
            return Task.CompletedTask;
        }

        private void ShutdownNow(ShutdownReason reason, bool destroyGameObject)
        {
            _state = RunnerState.Shutdown;
            _simulating = false;
            EngineLoop.BeforeUpdate -= OnBeforeUpdate;
            EngineLoop.AfterLateUpdate -= OnAfterLateUpdate;
            if (_host != null)
            {
                _host.RemoveClient(this);
            }
            else
            {
                if (SessionInfo != null && s_hosted.TryGetValue(SessionInfo.Name, out NetworkRunner hosted) && hosted == this)
                {
                    s_hosted.Remove(SessionInfo.Name);
                }

                foreach (NetworkRunner client in _clients.ToArray())
                {
                    client.ShutdownNow(ShutdownReason.DisconnectedByPluginLogic, true);
                }

                // Fusion destroys the session's objects, spawned and scene ones, when it shuts down.
                foreach (NetworkObject networkObject in _objects.Values.ToArray())
                {
                    DespawnNow(networkObject, true);
                }

                _objects.Clear();
                foreach (SimulationBehaviour behaviour in _simulation.ToArray())
                {
                    Unregister(behaviour);
                }

                _players.Clear();
                _playerObjects.Clear();
            }

            RaiseCallbacks(c => c.OnShutdown(this, reason));
            if (destroyGameObject && this != null)
            {
                Destroy(gameObject);
            }
        }

        private void StopQuietly()
        {
            _state = RunnerState.Shutdown;
            _simulating = false;
            EngineLoop.BeforeUpdate -= OnBeforeUpdate;
            EngineLoop.AfterLateUpdate -= OnAfterLateUpdate;
            if (SessionInfo != null && s_hosted.TryGetValue(SessionInfo.Name, out NetworkRunner hosted) && hosted == this)
            {
                s_hosted.Remove(SessionInfo.Name);
            }

            _host?._clients.Remove(this);
            foreach (NetworkRunner client in _clients.ToArray())
            {
                client.StopQuietly();
            }
        }

        private void KeepAcrossScenes()
        {
            if (transform.parent == null)
            {
                DontDestroyOnLoad(gameObject);
            }
        }

        private void AddOwnCallbacks()
        {
            foreach (INetworkRunnerCallbacks callbacks in GetComponentsInChildren<INetworkRunnerCallbacks>(true))
            {
                AddCallbacks(callbacks);
            }
        }

        public void AddCallbacks(params INetworkRunnerCallbacks[] callbacks)
        {
            foreach (INetworkRunnerCallbacks callback in callbacks)
            {
                if (callback != null && !_callbacks.Contains(callback))
                {
                    _callbacks.Add(callback);
                }
            }
        }

        private void RaiseCallbacks(Action<INetworkRunnerCallbacks> raise)
        {
            foreach (INetworkRunnerCallbacks callback in _callbacks.ToArray())
            {
                try
                {
                    raise(callback);
                }
                catch (Exception e)
                {
                    Debug.LogException(e, callback as UnityEngine.Object);
                }
            }
        }

        /// <summary>
        /// Completes a start after the current frame's render, so awaiting code resumes on a later frame, after
        /// the frame's destroys (as a start that goes through Photon's servers does).
        /// </summary>
        private static void CompleteLater(Action action)
        {
            Action handler = null;
            handler = () =>
            {
                EngineLoop.AfterLateUpdate -= handler;
                action();
            };
            EngineLoop.AfterLateUpdate += handler;
        }

        public static Task<List<RegionInfo>> GetAvailableRegions(string appId = null) => Task.FromResult(new List<RegionInfo>(AvailableRegions));

        #endregion

        #region Players

        private PlayerRef AllocatePlayer() => PlayerRef.FromId(++_nextPlayerId);

        internal bool IsLocalPlayer(PlayerRef player) => OwnRunner()?.LocalPlayer == player;

        /// <summary>
        /// The runner of the session (host or client) that plays on this machine, if any.
        /// </summary>
        private NetworkRunner OwnRunner() =>
            new[] { Session }.Concat(Session._clients).FirstOrDefault(runner => !runner.OnAnotherMachine && runner.IsRunning && runner.LocalPlayer != PlayerRef.None);

        private void AddPlayer(PlayerRef player)
        {
            _players.Add(player);
            foreach (SimulationBehaviour behaviour in Sorted())
            {
                if (behaviour is IPlayerJoined joined && IsSimulated(behaviour))
                {
                    Call(behaviour, () => joined.PlayerJoined(player));
                }
            }

            RaiseCallbacks(c => c.OnPlayerJoined(this, player));
            foreach (NetworkRunner client in _clients.ToArray())
            {
                client.RaiseCallbacks(c => c.OnPlayerJoined(client, player));
            }
        }

        private void RemoveClient(NetworkRunner client)
        {
            _clients.Remove(client);
            if (!_players.Remove(client.LocalPlayer))
            {
                return;
            }

            foreach (SimulationBehaviour behaviour in Sorted())
            {
                if (behaviour is IPlayerLeft left && IsSimulated(behaviour))
                {
                    Call(behaviour, () => left.PlayerLeft(client.LocalPlayer));
                }
            }

            RaiseCallbacks(c => c.OnPlayerLeft(this, client.LocalPlayer));
            foreach (NetworkRunner other in _clients.ToArray())
            {
                other.RaiseCallbacks(c => c.OnPlayerLeft(other, client.LocalPlayer));
            }
        }

        public void SetPlayerObject(PlayerRef player, NetworkObject networkObject)
        {
            if (networkObject == null)
            {
                Session._playerObjects.Remove(player);
            }
            else
            {
                Session._playerObjects[player] = networkObject;
            }
        }

        public bool TryGetPlayerObject(PlayerRef player, out NetworkObject networkObject)
        {
            if (Session._playerObjects.TryGetValue(player, out networkObject) && networkObject != null && networkObject.IsValid)
            {
                return true;
            }

            networkObject = null;
            return false;
        }

        public NetworkObject GetPlayerObject(PlayerRef player) => TryGetPlayerObject(player, out NetworkObject networkObject) ? networkObject : null;

        internal bool TryGetInput<T>(PlayerRef player, out T input)
        {
            if (Session._inputs.TryGetValue(player, out object value) && value is T typed)
            {
                input = typed;
                return true;
            }

            input = default;
            return false;
        }

        #endregion

        #region Spawn and despawn

        public NetworkObject Spawn(NetworkPrefabRef prefabRef, Vector3? position = null, Quaternion? rotation = null,
            PlayerRef? inputAuthority = null, OnBeforeSpawned onBeforeSpawned = null)
        {
            // The prefab here is a GameObject loaded from Resources under the ref's name, unlike
            // Fusion, which resolves a NetworkPrefabRef through its prefab table; an empty name or
            // a missing asset throws ArgumentException.
            GameObject prefab = string.IsNullOrEmpty(prefabRef.Name) ? null : Resources.Load<GameObject>(prefabRef.Name);
            if (prefab == null)
            {
                throw new ArgumentException($"Spawn: there is no prefab asset '{prefabRef.Name}' in Resources.");
            }

            return Spawn(prefab, position, rotation, inputAuthority, onBeforeSpawned);
        }

        public NetworkObject Spawn(NetworkObject prefab, Vector3? position = null, Quaternion? rotation = null,
            PlayerRef? inputAuthority = null, OnBeforeSpawned onBeforeSpawned = null) =>
            Spawn(prefab != null ? prefab.gameObject : null, position, rotation, inputAuthority, onBeforeSpawned);

        public NetworkObject Spawn(GameObject prefab, Vector3? position = null, Quaternion? rotation = null,
            PlayerRef? inputAuthority = null, OnBeforeSpawned onBeforeSpawned = null)
        {
            if (_host != null)
            {
                return _host.Spawn(prefab, position, rotation, inputAuthority, onBeforeSpawned);
            }

            if (prefab == null)
            {
                throw new ArgumentNullException(nameof(prefab), "Spawn: the prefab is null.");
            }

            if (!IsRunning)
            {
                Debug.LogError($"Spawn of '{prefab.name}': the runner is not running.");
                return null;
            }

            if (prefab.GetComponent<NetworkObject>() == null)
            {
                throw new ArgumentException($"Spawn: the prefab '{prefab.name}' has no NetworkObject.");
            }

            GameObject instance = UnityEngine.Object.Instantiate(prefab, position ?? prefab.transform.position, rotation ?? prefab.transform.rotation);
            NetworkObject root = instance.GetComponent<NetworkObject>();
            SpawnAll(new List<NetworkObject> { root }, inputAuthority ?? PlayerRef.None, onBeforeSpawned);
            return root;
        }

        /// <summary>
        /// Gives the objects (and the NetworkObjects nested in them) their ids and behaviours their storage, calls
        /// onBeforeSpawned, then Spawned on every NetworkBehaviour, then IAfterSpawned.
        /// </summary>
        private void SpawnAll(List<NetworkObject> roots, PlayerRef inputAuthority, OnBeforeSpawned onBeforeSpawned)
        {
            var objects = new List<NetworkObject>();
            foreach (NetworkObject root in roots)
            {
                foreach (NetworkObject networkObject in root.GetComponentsInChildren<NetworkObject>(true))
                {
                    if (!networkObject.IsSpawned)
                    {
                        Attach(networkObject, inputAuthority);
                        objects.Add(networkObject);
                    }
                }

                if (onBeforeSpawned != null)
                {
                    Call(root, () => onBeforeSpawned(this, root));
                }
            }

            // Spawned in script execution order, then hierarchy order.
            List<NetworkBehaviour> spawned = objects.SelectMany(o => o.Behaviours).OrderBy(b => ExecutionOrder(b.GetType())).ToList();
            foreach (NetworkBehaviour behaviour in spawned)
            {
                if (behaviour != null && behaviour.IsSpawned)
                {
                    Call(behaviour, behaviour.Spawned);
                    behaviour.RenderedState = NetworkedProperties.Snapshot(behaviour);
                }
            }

            foreach (NetworkObject networkObject in objects)
            {
                foreach (SimulationBehaviour behaviour in networkObject.SimulationBehaviours.ToArray())
                {
                    if (behaviour is IAfterSpawned afterSpawned && behaviour != null && networkObject.IsSpawned)
                    {
                        Call(behaviour, afterSpawned.AfterSpawned);
                    }
                }
            }
        }

        private void Attach(NetworkObject networkObject, PlayerRef inputAuthority)
        {
            networkObject.Id = new NetworkId(++_nextObjectId);
            networkObject.Runner = this;
            networkObject.InputAuthority = inputAuthority;
            networkObject.StateAuthority = LocalPlayer;
            networkObject.IsSpawned = true;
            networkObject.IsDespawning = false;
            networkObject.Behaviours.Clear();
            networkObject.SimulationBehaviours.Clear();
            _objects[networkObject.Id.Raw] = networkObject;
            foreach (SimulationBehaviour behaviour in networkObject.GetComponentsInChildren<SimulationBehaviour>(true))
            {
                if (behaviour.GetComponentInParent<NetworkObject>(true) != networkObject)
                {
                    continue;
                }

                behaviour.Object = networkObject;
                networkObject.SimulationBehaviours.Add(behaviour);
                Register(behaviour, this);
                if (behaviour is NetworkBehaviour networkBehaviour)
                {
                    networkBehaviour.Id = new NetworkBehaviourId(networkObject.Id, networkObject.Behaviours.Count);
                    networkBehaviour.IsSpawned = true;
                    networkObject.Behaviours.Add(networkBehaviour);
                    NetworkedProperties.CreateStorage(networkBehaviour);
                }
            }
        }

        public void Despawn(NetworkObject networkObject)
        {
            if (networkObject == null || !networkObject.IsValid)
            {
                return;
            }

            networkObject.Runner.DespawnNow(networkObject, true);
        }

        /// <summary>
        /// Despawned(runner, false) on the object's behaviours (nested objects too), then it leaves the session;
        /// destroy: its GameObject is destroyed at the end of the frame.
        /// </summary>
        internal void DespawnNow(NetworkObject networkObject, bool destroy)
        {
            if (!networkObject.IsSpawned || networkObject.IsDespawning)
            {
                return;
            }

            List<NetworkObject> objects = networkObject != null
                ? networkObject.GetComponentsInChildren<NetworkObject>(true).Where(o => o.IsSpawned && !o.IsDespawning && ReferenceEquals(o.Runner, this)).ToList()
                : new List<NetworkObject>();
            if (!objects.Contains(networkObject))
            {
                objects.Insert(0, networkObject);
            }

            foreach (NetworkObject member in objects)
            {
                member.IsDespawning = true;
            }

            foreach (NetworkObject member in objects)
            {
                foreach (NetworkBehaviour behaviour in member.Behaviours.ToArray())
                {
                    if (behaviour != null)
                    {
                        // hasState is always false here, whatever the reason for the despawn, so
                        // Despawned code cannot tell a runner shutdown from an ordinary despawn.
                        Call(behaviour, () => behaviour.Despawned(this, false));
                    }

                    behaviour.IsSpawned = false;
                }
            }

            foreach (NetworkObject member in objects)
            {
                member.IsSpawned = false;
                _objects.Remove(member.Id.Raw);
                _notSimulated.Remove(member);
                foreach (PlayerRef player in _playerObjects.Where(p => p.Value == member).Select(p => p.Key).ToList())
                {
                    _playerObjects.Remove(player);
                }

                foreach (SimulationBehaviour behaviour in member.SimulationBehaviours)
                {
                    Unregister(behaviour);
                }
            }

            if (destroy && networkObject != null)
            {
                Destroy(networkObject.gameObject);
            }
        }

        public bool TryFindObject(NetworkId objectId, out NetworkObject networkObject)
        {
            if (Session._objects.TryGetValue(objectId.Raw, out networkObject) && networkObject != null && networkObject.IsValid)
            {
                return true;
            }

            networkObject = null;
            return false;
        }

        public NetworkObject FindObject(NetworkId objectId) => TryFindObject(objectId, out NetworkObject networkObject) ? networkObject : null;

        public bool TryFindBehaviour(NetworkBehaviourId behaviourId, out NetworkBehaviour behaviour)
        {
            behaviour = null;
            if (!TryFindObject(behaviourId.Object, out NetworkObject networkObject) || behaviourId.Behaviour < 0 ||
                behaviourId.Behaviour >= networkObject.Behaviours.Count)
            {
                return false;
            }

            behaviour = networkObject.Behaviours[behaviourId.Behaviour];
            if (behaviour == null)
            {
                behaviour = null;
                return false;
            }

            return true;
        }

        public bool TryFindBehaviour<T>(NetworkBehaviourId behaviourId, out T behaviour) where T : NetworkBehaviour
        {
            behaviour = TryFindBehaviour(behaviourId, out NetworkBehaviour found) ? found as T : null;
            return behaviour != null;
        }

        /// <summary>
        /// Whether a client simulates the object; the host here simulates everything, so this is only kept.
        /// </summary>
        public void SetIsSimulated(NetworkObject networkObject, bool isSimulated)
        {
            if (isSimulated)
            {
                Session._notSimulated.Remove(networkObject);
            }
            else
            {
                Session._notSimulated.Add(networkObject);
            }
        }

        /// <summary>
        /// Returns a default PhysicsScene here, unlike Fusion, which gives the physics scene of the
        /// runner's simulation; the returned value is not tied to any loaded scene.
        /// </summary>
        public PhysicsScene GetPhysicsScene() => default;

        #endregion

        #region Scenes

        public Task LoadScene(SceneRef sceneRef, LoadSceneMode loadSceneMode = LoadSceneMode.Single)
        {
            var completion = new TaskCompletionSource<bool>();
            if (!IsSceneAuthority)
            {
                completion.SetException(new InvalidOperationException("LoadScene: only the scene authority loads scenes."));
                return completion.Task;
            }

            if (loadSceneMode == LoadSceneMode.Single)
            {
                // The objects of the scenes that unload leave the session first.
                foreach (NetworkObject networkObject in _objects.Values.ToArray())
                {
                    if (networkObject != null && networkObject.gameObject.scene.handle != SceneManager.DontDestroyOnLoadHandle)
                    {
                        DespawnNow(networkObject, false);
                    }
                }

                foreach (SimulationBehaviour behaviour in _simulation.ToArray())
                {
                    if (behaviour.Object == null && behaviour.gameObject.scene.handle != SceneManager.DontDestroyOnLoadHandle)
                    {
                        Unregister(behaviour);
                    }
                }
            }

            _sceneManager.Load(sceneRef, loadSceneMode, scene =>
            {
                if (IsRunning)
                {
                    OnSceneLoaded(scene, sceneRef);
                }

                CompleteLater(() => completion.TrySetResult(true));
            });
            return completion.Task;
        }

        /// <summary>
        /// Spawns the scene's NetworkObjects, registers its other simulation behaviours, then raises ISceneLoadDone.
        /// </summary>
        private void OnSceneLoaded(Scene scene, SceneRef sceneRef)
        {
            var roots = new List<NetworkObject>();
            foreach (GameObject root in scene.GetRootGameObjects())
            {
                foreach (NetworkObject networkObject in root.GetComponentsInChildren<NetworkObject>(true))
                {
                    Transform parent = networkObject.transform.parent;
                    if (!networkObject.IsSpawned && (parent == null || parent.GetComponentInParent<NetworkObject>(true) == null))
                    {
                        roots.Add(networkObject);
                    }
                }

                foreach (SimulationBehaviour behaviour in root.GetComponentsInChildren<SimulationBehaviour>(true))
                {
                    if (behaviour.Object == null)
                    {
                        Register(behaviour, this);
                    }
                }
            }

            SpawnAll(roots, PlayerRef.None, null);
            var args = new SceneLoadDoneArgs(sceneRef, roots.ToArray());
            foreach (SimulationBehaviour behaviour in Sorted())
            {
                if (behaviour is ISceneLoadDone loadDone && IsSimulated(behaviour))
                {
                    Call(behaviour, () => loadDone.SceneLoadDone(args));
                }
            }
        }

        #endregion

        #region Simulation

        internal void Register(SimulationBehaviour behaviour, NetworkRunner runner)
        {
            behaviour.Runner = runner;
            if (!behaviour.IsRegistered)
            {
                behaviour.IsRegistered = true;
                _simulation.Add(behaviour);
                _sorted = null;
            }
        }

        internal void Unregister(SimulationBehaviour behaviour)
        {
            NetworkRunner session = Session;
            behaviour.IsRegistered = false;
            if (session._simulation.Remove(behaviour))
            {
                session._sorted = null;
            }
        }

        private SimulationBehaviour[] Sorted()
        {
            if (_sorted == null)
            {
                _simulation.RemoveAll(b => b == null);
                _sorted = _simulation.OrderBy(b => ExecutionOrder(b.GetType())).ThenBy(b => b.Sequence).ToArray();
            }

            return _sorted;
        }

        private static int ExecutionOrder(Type type)
        {
            if (!s_executionOrders.TryGetValue(type, out int order))
            {
                order = type.GetCustomAttribute<DefaultExecutionOrder>(false)?.order ?? 0;
                s_executionOrders[type] = order;
            }

            return order;
        }

        private static bool IsSimulated(SimulationBehaviour behaviour) =>
            behaviour != null && behaviour.IsRegistered && behaviour.isActiveAndEnabled &&
            (!(behaviour is NetworkBehaviour networkBehaviour) || networkBehaviour.IsSpawned);

        internal static void Call(UnityEngine.Object context, Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e, context);
            }
        }

        private void OnBeforeUpdate()
        {
            if (!_simulating || _host != null)
            {
                return;
            }

            PruneDestroyed();
            foreach (SimulationBehaviour behaviour in Sorted())
            {
                if (behaviour is IBeforeUpdate beforeUpdate && IsSimulated(behaviour))
                {
                    Call(behaviour, beforeUpdate.BeforeUpdate);
                }
            }

            _accumulator += Time.deltaTime;
            int ticks = 0;
            while (_accumulator >= DeltaTime - 1e-6f && _simulating)
            {
                _accumulator -= DeltaTime;
                if (++ticks > MaxTicksPerFrame)
                {
                    _accumulator = 0f;
                    break;
                }

                RunTick();
            }
        }

        private void RunTick()
        {
            _tick++;
            _inputs.Clear();
            PollInput();

            foreach (SimulationBehaviour behaviour in Sorted())
            {
                if (behaviour is IBeforeTick beforeTick && IsSimulated(behaviour))
                {
                    Call(behaviour, beforeTick.BeforeTick);
                }
            }

            foreach (SimulationBehaviour behaviour in Sorted())
            {
                if (IsSimulated(behaviour))
                {
                    Call(behaviour, behaviour.FixedUpdateNetwork);
                }
            }

            foreach (SimulationBehaviour behaviour in Sorted())
            {
                if (behaviour is IAfterTick afterTick && IsSimulated(behaviour))
                {
                    Call(behaviour, afterTick.AfterTick);
                }
            }
        }

        /// <summary>
        /// Asks for this machine's input of the tick, for the player of the runner that plays here: that runner's
        /// input callbacks are raised, and the session's, where the shared objects' behaviours listen through their
        /// Runner. The simulation hands it to the objects whose input authority that player is.
        /// </summary>
        private void PollInput()
        {
            NetworkRunner own = OwnRunner();
            if (own == null)
            {
                return;
            }

            var slot = new NetworkInput.InputSlot();
            var input = new NetworkInput(slot);
            foreach (NetworkRunner runner in new[] { this, own }.Distinct())
            {
                runner.RaiseCallbacks(c => c.OnInput(own, input));
            }

            if (slot.Value != null)
            {
                _inputs[own.LocalPlayer] = slot.Value;
            }
        }

        private void OnAfterLateUpdate()
        {
            if (!_simulating || _host != null)
            {
                return;
            }

            PruneDestroyed();
            SimulationBehaviour[] sorted = Sorted();
            foreach (SimulationBehaviour behaviour in sorted)
            {
                if (behaviour is NetworkBehaviour networkBehaviour && networkBehaviour.IsSpawned && networkBehaviour != null)
                {
                    networkBehaviour.RenderedState = NetworkedProperties.DetectChanges(networkBehaviour, networkBehaviour.RenderedState);
                }
            }

            foreach (SimulationBehaviour behaviour in sorted)
            {
                if (IsSimulated(behaviour))
                {
                    Call(behaviour, behaviour.Render);
                }
            }

            foreach (SimulationBehaviour behaviour in Sorted())
            {
                if (behaviour is IAfterUpdate afterUpdate && IsSimulated(behaviour))
                {
                    Call(behaviour, afterUpdate.AfterUpdate);
                }
            }
        }

        /// <summary>
        /// Lets go of objects and behaviours that were destroyed without a despawn.
        /// </summary>
        private void PruneDestroyed()
        {
            foreach (KeyValuePair<uint, NetworkObject> entry in _objects.Where(e => e.Value == null).ToList())
            {
                entry.Value.IsSpawned = false;
                _objects.Remove(entry.Key);
            }

            if (_simulation.Any(b => b == null))
            {
                _simulation.RemoveAll(b => b == null);
                _sorted = null;
            }
        }

        #endregion
    }
}
