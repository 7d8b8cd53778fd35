// Stand-in for Photon Fusion's value types (working: player and object ids, NetworkBool, Tick, TickTimer counted
// in the runner's ticks, NetworkButtons as bits, NetworkInput that carries the struct the input callback sets,
// NetworkPrefabRef naming a prefab asset in Resources, SceneRef as a build index).
using System;
using UnityEngine;

namespace Fusion
{
    public interface INetworkStruct
    {
    }

    public interface INetworkInput : INetworkStruct
    {
    }

    /// <summary>
    /// A player of the session: 1, 2, ... in join order; None is 0.
    /// </summary>
    [Serializable]
    public struct PlayerRef : IEquatable<PlayerRef>
    {
        [SerializeField] private int _id;

        private PlayerRef(int id)
        {
            _id = id;
        }

        public static PlayerRef None => default;

        public int PlayerId => _id;

        internal static PlayerRef FromId(int id) => new PlayerRef(id);

        public bool Equals(PlayerRef other) => _id == other._id;

        public override bool Equals(object obj) => obj is PlayerRef other && Equals(other);

        public override int GetHashCode() => _id;

        public override string ToString() => _id == 0 ? "[Player:None]" : $"[Player:{_id}]";

        public static bool operator ==(PlayerRef a, PlayerRef b) => a._id == b._id;

        public static bool operator !=(PlayerRef a, PlayerRef b) => a._id != b._id;
    }

    /// <summary>
    /// A spawned NetworkObject's id; 0 is invalid.
    /// </summary>
    [Serializable]
    public struct NetworkId : IEquatable<NetworkId>
    {
        public uint Raw;

        internal NetworkId(uint raw)
        {
            Raw = raw;
        }

        public bool IsValid => Raw != 0;

        public bool Equals(NetworkId other) => Raw == other.Raw;

        public override bool Equals(object obj) => obj is NetworkId other && Equals(other);

        public override int GetHashCode() => (int)Raw;

        public override string ToString() => $"[Id:{Raw}]";

        public static bool operator ==(NetworkId a, NetworkId b) => a.Raw == b.Raw;

        public static bool operator !=(NetworkId a, NetworkId b) => a.Raw != b.Raw;
    }

    /// <summary>
    /// A NetworkBehaviour: its object's id and its index among that object's behaviours.
    /// </summary>
    [Serializable]
    public struct NetworkBehaviourId : IEquatable<NetworkBehaviourId>
    {
        public NetworkId Object;
        public int Behaviour;

        internal NetworkBehaviourId(NetworkId obj, int behaviour)
        {
            Object = obj;
            Behaviour = behaviour;
        }

        public static NetworkBehaviourId None => default;

        public bool Equals(NetworkBehaviourId other) => Object == other.Object && Behaviour == other.Behaviour;

        public override bool Equals(object obj) => obj is NetworkBehaviourId other && Equals(other);

        public override int GetHashCode() => ((int)Object.Raw * 397) ^ Behaviour;

        public override string ToString() => $"[Object:{Object.Raw}, Behaviour:{Behaviour}]";

        public static bool operator ==(NetworkBehaviourId a, NetworkBehaviourId b) => a.Equals(b);

        public static bool operator !=(NetworkBehaviourId a, NetworkBehaviourId b) => !a.Equals(b);
    }

    [Serializable]
    public struct NetworkBool : IEquatable<NetworkBool>
    {
        [SerializeField] private int _value;

        public NetworkBool(bool value)
        {
            _value = value ? 1 : 0;
        }

        public bool Equals(NetworkBool other) => _value == other._value;

        public override bool Equals(object obj) => obj is NetworkBool other && Equals(other);

        public override int GetHashCode() => _value;

        public override string ToString() => (_value != 0).ToString();

        public static implicit operator bool(NetworkBool value) => value._value != 0;

        public static implicit operator NetworkBool(bool value) => new NetworkBool(value);
    }

    [Serializable]
    public struct Tick : IEquatable<Tick>
    {
        public int Raw;

        public Tick(int raw)
        {
            Raw = raw;
        }

        public bool Equals(Tick other) => Raw == other.Raw;

        public override bool Equals(object obj) => obj is Tick other && Equals(other);

        public override int GetHashCode() => Raw;

        public override string ToString() => Raw.ToString();

        public static implicit operator int(Tick tick) => tick.Raw;

        public static implicit operator Tick(int raw) => new Tick(raw);
    }

    /// <summary>
    /// A timer that ends at a tick of the runner; None is not running.
    /// </summary>
    [Serializable]
    public struct TickTimer : IEquatable<TickTimer>
    {
        [SerializeField] private int _target;

        public static TickTimer None => default;

        public bool IsRunning => _target > 0;

        public static TickTimer CreateFromSeconds(NetworkRunner runner, float delayInSeconds) =>
            CreateFromTicks(runner, Mathf.CeilToInt(delayInSeconds * runner.TickRate));

        public static TickTimer CreateFromTicks(NetworkRunner runner, int ticks) =>
            new TickTimer { _target = Math.Max(1, runner.Tick + Math.Max(0, ticks)) };

        public bool Expired(NetworkRunner runner) => IsRunning && runner != null && runner.Tick >= _target;

        public bool ExpiredOrNotRunning(NetworkRunner runner) => !IsRunning || (runner != null && runner.Tick >= _target);

        public float? RemainingTime(NetworkRunner runner)
        {
            if (!IsRunning || runner == null)
            {
                return null;
            }

            return Math.Max(0, _target - runner.Tick) * runner.DeltaTime;
        }

        public bool Equals(TickTimer other) => _target == other._target;

        public override bool Equals(object obj) => obj is TickTimer other && Equals(other);

        public override int GetHashCode() => _target;

        public override string ToString() => IsRunning ? $"[TickTimer: {_target}]" : "[TickTimer: None]";
    }

    /// <summary>
    /// Up to 32 buttons as bits.
    /// </summary>
    [Serializable]
    public struct NetworkButtons : IEquatable<NetworkButtons>
    {
        [SerializeField] private int _bits;

        public bool IsSet(int button) => (_bits & (1 << button)) != 0;

        public void Set(int button, bool state)
        {
            if (state)
            {
                _bits |= 1 << button;
            }
            else
            {
                _bits &= ~(1 << button);
            }
        }

        public bool WasPressed(NetworkButtons previous, int button) => IsSet(button) && !previous.IsSet(button);

        public bool Equals(NetworkButtons other) => _bits == other._bits;

        public override bool Equals(object obj) => obj is NetworkButtons other && Equals(other);

        public override int GetHashCode() => _bits;
    }

    /// <summary>
    /// The input of one player for one tick, as the input callbacks set it. Copies share the slot, so Set on the
    /// copy a callback gets is what GetInput reads.
    /// </summary>
    public struct NetworkInput
    {
        private readonly InputSlot _slot;

        internal NetworkInput(InputSlot slot)
        {
            _slot = slot;
        }

        public void Set<T>(T input) where T : struct, INetworkInput
        {
            if (_slot != null)
            {
                _slot.Value = input;
            }
        }

        internal sealed class InputSlot
        {
            public object Value;
        }
    }

    /// <summary>
    /// Names a prefab asset: the Resources name of a GameObject with a NetworkObject ("Prefabs/Player").
    /// </summary>
    [Serializable]
    public struct NetworkPrefabRef : IEquatable<NetworkPrefabRef>
    {
        /// <summary>
        /// Here a prefab is named by its Resources path, and equality ignores letter case. Fusion's
        /// NetworkPrefabRef identifies the prefab asset by a GUID, not by a name.
        /// </summary>
        public string Name;

        internal NetworkPrefabRef(string name)
        {
            Name = name;
        }

        public bool Equals(NetworkPrefabRef other) => string.Equals(Name, other.Name, StringComparison.OrdinalIgnoreCase);

        public override bool Equals(object obj) => obj is NetworkPrefabRef other && Equals(other);

        public override int GetHashCode() => Name == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(Name);

        public override string ToString() => $"[Prefab:{Name}]";
    }

    /// <summary>
    /// A scene by build index; None is not valid.
    /// </summary>
    [Serializable]
    public struct SceneRef : IEquatable<SceneRef>
    {
        [SerializeField] private int _raw;

        public bool IsValid => _raw > 0;

        public int AsIndex => _raw - 1;

        public static SceneRef FromIndex(int index) => new SceneRef { _raw = index + 1 };

        public bool Equals(SceneRef other) => _raw == other._raw;

        public override bool Equals(object obj) => obj is SceneRef other && Equals(other);

        public override int GetHashCode() => _raw;

        public override string ToString() => IsValid ? $"[Scene:{AsIndex}]" : "[Scene:None]";
    }

    public readonly struct SceneLoadDoneArgs
    {
        public SceneLoadDoneArgs(SceneRef sceneRef, NetworkObject[] sceneObjects)
        {
            SceneRef = sceneRef;
            SceneObjects = sceneObjects;
        }

        public SceneRef SceneRef { get; }

        public NetworkObject[] SceneObjects { get; }
    }

    public enum GameMode
    {
        Single = 1,
        Shared,
        Server,
        Host,
        Client,
        AutoHostOrClient
    }

    /// <summary>
    /// This stub has only six of Fusion's shutdown reasons; Fusion also has others, such as
    /// GameIsFull and ConnectionTimeout. Cast to a number, any reason after Error therefore need
    /// not match Fusion's value.
    /// </summary>
    public enum ShutdownReason
    {
        Ok = 0,
        Error,
        DisconnectedByPluginLogic,
        GameNotFound,
        GameIdAlreadyExists,
        AlreadyRunning
    }

    public class SessionInfo
    {
        internal SessionInfo(string name, string region)
        {
            Name = name;
            Region = region;
        }

        public string Name { get; }

        public string Region { get; }

        public override string ToString() => $"[SessionInfo: {Name} ({Region})]";
    }

    public class RegionInfo
    {
        internal RegionInfo(string regionCode, int regionPing)
        {
            RegionCode = regionCode;
            RegionPing = regionPing;
        }

        public string RegionCode { get; }

        public int RegionPing { get; }
    }

    public struct StartGameArgs
    {
        public GameMode GameMode;
        public string SessionName;
        public SceneRef Scene;
        public NetworkSceneManagerDefault SceneManager;
        public int? PlayerCount;
        public Photon.Realtime.FusionAppSettings CustomPhotonAppSettings;
    }

    public class StartGameResult
    {
        internal StartGameResult(ShutdownReason reason, string errorMessage = null)
        {
            ShutdownReason = reason;
            ErrorMessage = errorMessage;
        }

        public bool Ok => ShutdownReason == ShutdownReason.Ok;

        public ShutdownReason ShutdownReason { get; }

        public string ErrorMessage { get; }

        public override string ToString() => Ok ? "[StartGameResult: Ok]" : $"[StartGameResult: {ShutdownReason} {ErrorMessage}]";
    }
}
