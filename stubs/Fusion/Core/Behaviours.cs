// Stand-in for Photon Fusion's behaviours (working: SimulationBehaviour and NetworkBehaviour get Runner/Object
// from the runner that spawns them, Spawned/Despawned, FixedUpdateNetwork at the tick rate and Render each frame;
// NetworkObject has its id and authorities; GetInput returns what the input callbacks set for the object's
// input authority; GetPropertyReader reads a [Networked] property from a state buffer; the callback interfaces
// are raised by the runner).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Fusion
{
    public interface IPlayerJoined
    {
        void PlayerJoined(PlayerRef player);
    }

    public interface IPlayerLeft
    {
        void PlayerLeft(PlayerRef player);
    }

    public interface ISceneLoadDone
    {
        void SceneLoadDone(in SceneLoadDoneArgs sceneInfo);
    }

    public interface IAfterSpawned
    {
        void AfterSpawned();
    }

    public interface IBeforeUpdate
    {
        void BeforeUpdate();
    }

    public interface IAfterUpdate
    {
        void AfterUpdate();
    }

    public interface IBeforeTick
    {
        void BeforeTick();
    }

    public interface IStateAuthorityChanged
    {
        void StateAuthorityChanged();
    }

    /// <summary>
    /// A behaviour the runner simulates: those on the runner's object, in a loaded scene, or on a spawned
    /// NetworkObject. (Fusion's own Behaviour base class is left out: src names UnityEngine's Behaviour in a file
    /// that also uses Fusion, which the two classes would make ambiguous.)
    /// </summary>
    public abstract class SimulationBehaviour : MonoBehaviour
    {
        private NetworkObject _object;

        internal bool IsRegistered;

        public NetworkRunner Runner { get; internal set; }

        /// <summary>
        /// The NetworkObject this behaviour belongs to (the nearest one up the hierarchy), spawned or not.
        /// </summary>
        public NetworkObject Object
        {
            get
            {
                if (_object == null && gameObject != null)
                {
                    _object = GetComponentInParent<NetworkObject>(true);
                }

                return _object;
            }
            internal set => _object = value;
        }

        public virtual void FixedUpdateNetwork()
        {
        }

        public virtual void Render()
        {
        }
    }

    public abstract class NetworkBehaviour : SimulationBehaviour
    {
        private Dictionary<string, object> _refStorage;

        internal object[] RenderedState;

        internal bool IsSpawned;

        public NetworkBehaviourId Id { get; internal set; }

        /// <summary>
        /// Whether the behaviour is spawned (and not yet despawned).
        /// </summary>
        public bool IsValid => IsSpawned && Object != null && Object.IsValid;

        public bool HasStateAuthority => Object != null && Object.HasStateAuthority;

        public bool HasInputAuthority => Object != null && Object.HasInputAuthority;

        /// <summary>
        /// Whether the inspector may edit the networked state: not spawned yet, or spawned with state authority.
        /// </summary>
        public bool IsEditorWritable => !IsSpawned || HasStateAuthority;

        public virtual void Spawned()
        {
        }

        public virtual void Despawned(NetworkRunner runner, bool hasState)
        {
        }

        /// <summary>
        /// The input the object's input authority gave for the current tick.
        /// </summary>
        public bool GetInput<T>(out T input) where T : struct, INetworkInput
        {
            input = default;
            if (!IsSpawned || Runner == null || Object == null || Object.InputAuthority == PlayerRef.None)
            {
                return false;
            }

            return Runner.TryGetInput(Object.InputAuthority, out input);
        }

        public PropertyReader<T> GetPropertyReader<T>(string property)
        {
            if (NetworkedProperties.IndexOf(GetType(), property) < 0)
            {
                throw new ArgumentException($"{GetType().Name} has no [Networked] property '{property}'.");
            }

            return new PropertyReader<T>(property);
        }

        /// <summary>
        /// No snapshot interpolation here: this process renders the latest state, so there are no buffers.
        /// </summary>
        public bool TryGetSnapshotsBuffers(out NetworkBehaviourBuffer from, out NetworkBehaviourBuffer to, out float alpha)
        {
            from = default;
            to = default;
            alpha = 0f;
            return false;
        }

        // Interest management: every player here sees everything.
        public void ReplicateTo(PlayerRef player, bool replicate)
        {
        }

        public void ReplicateToAll(bool replicate)
        {
        }

        /// <summary>
        /// The storage of a "[Networked] ref T Name => ref MakeRef&lt;T&gt;()" property, one per property.
        /// </summary>
        protected ref T MakeRef<T>([CallerMemberName] string property = "")
        {
            _refStorage ??= new Dictionary<string, object>();
            if (!_refStorage.TryGetValue(property, out object box))
            {
                box = new RefBox<T>();
                _refStorage[property] = box;
            }

            return ref ((RefBox<T>)box).Value;
        }

        internal object ReadRefValue(string property) =>
            _refStorage != null && _refStorage.TryGetValue(property, out object box) ? ((IRefBox)box).Boxed : null;

        private interface IRefBox
        {
            object Boxed { get; }
        }

        private sealed class RefBox<T> : IRefBox
        {
            public T Value;

            public object Boxed => Value;
        }

        /// <summary>
        /// Reads one [Networked] property of this behaviour type from a state buffer.
        /// </summary>
        public readonly struct PropertyReader<T>
        {
            private readonly string _property;

            internal PropertyReader(string property)
            {
                _property = property;
            }

            public T Read(NetworkBehaviourBuffer buffer) => buffer.Read<T>(_property);

            public (T, T) Read(NetworkBehaviourBuffer from, NetworkBehaviourBuffer to) => (Read(from), Read(to));
        }
    }

    /// <summary>
    /// Fusion's base for networked transforms (NetworkTransform, KCC, NetworkRigidbody); the transform itself is
    /// the state here.
    /// </summary>
    public abstract class NetworkTRSP : NetworkBehaviour
    {
    }

    public sealed class NetworkObject : MonoBehaviour
    {
        internal readonly List<NetworkBehaviour> Behaviours = new List<NetworkBehaviour>();
        internal readonly List<SimulationBehaviour> SimulationBehaviours = new List<SimulationBehaviour>();
        internal bool IsSpawned;
        internal bool IsDespawning;

        public NetworkId Id { get; internal set; }

        public NetworkRunner Runner { get; internal set; }

        public PlayerRef InputAuthority { get; internal set; }

        public PlayerRef StateAuthority { get; internal set; }

        public bool IsValid => IsSpawned && Runner != null;

        public bool IsInSimulation => IsValid;

        public bool HasStateAuthority => IsValid && Runner.IsRunning && Runner.IsServer && StateAuthority == Runner.LocalPlayer;

        /// <summary>
        /// Whether the input authority plays on this machine: the player of the session's runner (host or client) that
        /// does not stand for another machine.
        /// </summary>
        public bool HasInputAuthority => IsValid && InputAuthority != PlayerRef.None && Runner.IsLocalPlayer(InputAuthority);

        public bool IsProxy => IsValid && !HasStateAuthority && !HasInputAuthority;

        /// <summary>
        /// Shared mode's authority transfer; this process already holds every object's state authority.
        /// </summary>
        public void RequestStateAuthority()
        {
            if (!IsValid || StateAuthority == Runner.LocalPlayer)
            {
                return;
            }

            StateAuthority = Runner.LocalPlayer;
            foreach (NetworkBehaviour behaviour in Behaviours.ToArray())
            {
                if (behaviour is IStateAuthorityChanged changed)
                {
                    NetworkRunner.Call(behaviour, changed.StateAuthorityChanged);
                }
            }
        }

        private void OnDestroy()
        {
            // Destroyed without Despawn (a scene unload, Destroy by code): the runner lets it go as Fusion does.
            if (IsSpawned && Runner != null && Runner.IsRunning)
            {
                Runner.DespawnNow(this, false);
            }
        }
    }

    public static class NetworkBehaviourUtils
    {
        /// <summary>
        /// Takes a destroyed simulation behaviour out of its runner.
        /// </summary>
        public static void InternalOnDestroy(SimulationBehaviour behaviour)
        {
            if (behaviour != null && !ReferenceEquals(behaviour.Runner, null))
            {
                behaviour.Runner.Unregister(behaviour);
            }
        }
    }
}
