// Stand-in for Fusion's KCC addon (kept plain: each tick the KCC runs its processors' stages (ISetKinematicSpeed,
// then ISetKinematicVelocity, processors by priority, highest first) and moves its transform by the velocity they
// leave (kinematic + dynamic, horizontal) times the tick's DeltaTime. Vertically, a jump's impulse and gravity move
// it down onto the ground: the top of the nearest solid collider below its feet (a step's height up counts). With
// no collider below at all it stands where it is. A ground that is a platform (IPlatform) carries it along and is
// its one interaction. No side collisions, no history).
// The project's own KCC plugin interfaces (IBeforeStage, IAfterStage in src/Fusion) are called by name, since
// this assembly cannot see them).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Fusion.Addons.KCC
{
    [Serializable]
    public class KCCSettings
    {
        public float Radius = 0.35f;
        public float Height = 1.8f;
    }

    public class KCCData
    {
        public int Tick;
        public float DeltaTime;
        public float LookPitch;
        public float LookYaw;
        public Vector3 InputDirection;
        public Vector3 TargetPosition;
        public Vector3 Gravity = new Vector3(0f, -9.81f, 0f);
        public Vector3 DynamicVelocity;
        public Vector3 KinematicVelocity;
        public float KinematicSpeed;
        public Vector3 JumpImpulse;
        public bool HasJumped;
        public Vector3 RealVelocity;
        public float RealSpeed;
        public bool IsGrounded = true;

        public Quaternion TransformRotation => Quaternion.Euler(0f, LookYaw, 0f);

        public Quaternion LookRotation => Quaternion.Euler(LookPitch, LookYaw, 0f);

        public Vector3 LookDirection => LookRotation * Vector3.forward;

        public Vector2 GetLookRotation(bool pitch = true, bool yaw = true) => new Vector2(pitch ? LookPitch : 0f, yaw ? LookYaw : 0f);
    }

    /// <summary>
    /// A kinematic character controller that moves by its processors' velocity; see the file header.
    /// </summary>
    public class KCC : NetworkTRSP
    {
        private const string PluginNamespace = "Fusion.Addons.KCC.";

        private static readonly Dictionary<(Type, string), MethodInfo> s_pluginMethods = new Dictionary<(Type, string), MethodInfo>();

        [SerializeField] private KCCSettings _settings = new KCCSettings();

        private readonly KCCData _data = new KCCData();
        private readonly List<Action<KCC>> _onSpawn = new List<Action<KCC>>();
        private List<IKCCProcessor> _processors;
        private bool _isActive = true;
        private bool _processorsEntered;
        private bool _spawnDone;
        private float _verticalSpeed;
        private Collider _ground;
        private Vector3 _groundPosition;
        private Quaternion _groundRotation;

        public KCCSettings Settings => _settings;

        /// <summary>
        /// The state: one set of data for the ticks and the render.
        /// </summary>
        public KCCData Data => _data;

        public KCCData FixedData => _data;

        public Transform Transform => transform;

        /// <summary>
        /// The capsule on the KCC's own object or, where the real KCC keeps it, on a child object (active or not).
        /// </summary>
        public CapsuleCollider Collider =>
            GetComponent<CapsuleCollider>() ?? transform.Cast<Transform>().Select(child => child.GetComponent<CapsuleCollider>()).FirstOrDefault(capsule => capsule != null);

        public bool IsActive => _isActive;

        public bool IsInFixedUpdate { get; private set; }

        public bool IsInResimulationUpdate => false;

        public override void Spawned()
        {
            _data.TargetPosition = transform.position;
            Vector3 euler = transform.rotation.eulerAngles;
            _data.LookYaw = NormalizeAngle(euler.y);
            _data.Tick = Runner.Tick;
            _data.DeltaTime = Runner.DeltaTime;
            EnterProcessors();
            _spawnDone = true;
            foreach (Action<KCC> action in _onSpawn.ToArray())
            {
                NetworkRunner.Call(this, () => action(this));
            }

            _onSpawn.Clear();
        }

        public override void Despawned(NetworkRunner runner, bool hasState) => _spawnDone = false;

        /// <summary>
        /// Runs the action now if the KCC is spawned, else once it is.
        /// </summary>
        public void InvokeOnSpawn(Action<KCC> action)
        {
            if (_spawnDone)
            {
                action(this);
            }
            else
            {
                _onSpawn.Add(action);
            }
        }

        public void SetActive(bool isActive) => _isActive = isActive;

        public void SetPosition(Vector3 position)
        {
            _ground = null;
            _data.TargetPosition = position;
            transform.position = position;
        }

        public void SetInputDirection(Vector3 direction, bool clampToNormalized = true)
        {
            _data.InputDirection = clampToNormalized && direction.sqrMagnitude > 1f ? direction.normalized : direction;
        }

        public Vector2 GetLookRotation(bool pitch = true, bool yaw = true) => _data.GetLookRotation(pitch, yaw);

        public void SetLookRotation(float pitch, float yaw)
        {
            _data.LookPitch = Mathf.Clamp(NormalizeAngle(pitch), -90f, 90f);
            _data.LookYaw = NormalizeAngle(yaw);
            transform.rotation = _data.TransformRotation;
        }

        public void SetLookRotation(Vector2 lookRotation) => SetLookRotation(lookRotation.x, lookRotation.y);

        public void SetLookRotation(Vector2 lookRotation, float minPitch, float maxPitch) =>
            SetLookRotation(Mathf.Clamp(NormalizeAngle(lookRotation.x), minPitch, maxPitch), lookRotation.y);

        public void SetLookRotation(Quaternion lookRotation)
        {
            Vector3 euler = lookRotation.eulerAngles;
            SetLookRotation(euler.x, euler.y);
        }

        /// <summary>
        /// Recorded in the data (JumpImpulse, HasJumped); its upward part lifts the KCC from the next tick on.
        /// </summary>
        public void Jump(Vector3 impulse)
        {
            _data.JumpImpulse += impulse;
            _data.HasJumped = true;
            _verticalSpeed += impulse.y;
            _data.IsGrounded = false;
        }

        public T GetProcessor<T>() where T : class => Processors().OfType<T>().FirstOrDefault();

        /// <summary>
        /// Processors that come into play by touching colliders: here only the platform the KCC stands on.
        /// </summary>
        public T GetInteraction<T>() where T : class => _ground != null && FindPlatform(_ground) != null ? _ground.GetComponentInParent<T>() : null;

        /// <summary>
        /// No history is kept here.
        /// </summary>
        public KCCData GetHistoryData(int tick) => null;

        public override void FixedUpdateNetwork()
        {
            if (!_isActive)
            {
                return;
            }

            EnterProcessors();
            _data.Tick = Runner.Tick;
            _data.DeltaTime = Runner.DeltaTime;
            _data.TargetPosition = transform.position + PlatformDelta();
            _data.KinematicSpeed = 0f;
            _data.KinematicVelocity = Vector3.zero;
            _data.DynamicVelocity = new Vector3(0f, _verticalSpeed, 0f);

            List<IKCCProcessor> processors = Processors()
                .Where(p => !(p is Behaviour behaviour) || behaviour.isActiveAndEnabled)
                .OrderByDescending(p => ((IKCCProcessorHooks)p).GetPriority(this))
                .ToList();
            IsInFixedUpdate = true;
            try
            {
                CallPlugins(processors, "IBeforeStage", "BeforeStage");
                RunStage<ISetKinematicSpeed>(processors);
                RunStage<ISetKinematicVelocity>(processors);

                Vector3 velocity = _data.KinematicVelocity + _data.DynamicVelocity;
                velocity.y = 0f;
                _data.TargetPosition += velocity * _data.DeltaTime;
                MoveVertically();
                _data.RealVelocity = velocity;
                _data.RealSpeed = velocity.magnitude;
                transform.SetPositionAndRotation(_data.TargetPosition, _data.TransformRotation);
                CallPlugins(processors, "IAfterStage", "AfterStage");
            }
            finally
            {
                IsInFixedUpdate = false;
                _data.JumpImpulse = Vector3.zero;
                _data.HasJumped = false;
            }
        }

        /// <summary>
        /// Gravity and the jump's speed move the KCC; it lands on the ground below (see the file header).
        /// </summary>
        private void MoveVertically()
        {
            const float stepHeight = 0.5f;
            Vector3 position = _data.TargetPosition;
            Collider ground = null;
            float groundHeight = float.NegativeInfinity;
            foreach (RaycastHit hit in UnityEngine.Physics.RaycastAll(position + Vector3.up * stepHeight, Vector3.down, float.PositiveInfinity, ~0, QueryTriggerInteraction.Ignore))
            {
                if (!hit.collider.transform.IsChildOf(transform) && hit.point.y > groundHeight)
                {
                    ground = hit.collider;
                    groundHeight = hit.point.y;
                }
            }

            if (ground == null)
            {
                _verticalSpeed = 0f;
                _data.IsGrounded = true;
            }
            else
            {
                if (!_data.IsGrounded || _verticalSpeed > 0f || position.y > groundHeight)
                {
                    _verticalSpeed += _data.Gravity.y * _data.DeltaTime;
                    position.y += _verticalSpeed * _data.DeltaTime;
                }

                _data.IsGrounded = position.y <= groundHeight && _verticalSpeed <= 0f;
                if (_data.IsGrounded)
                {
                    position.y = groundHeight;
                    _verticalSpeed = 0f;
                }
            }

            _data.DynamicVelocity.y = _verticalSpeed;
            _data.TargetPosition = position;
            _ground = _data.IsGrounded ? ground : null;
            if (_ground != null)
            {
                _groundPosition = _ground.transform.position;
                _groundRotation = _ground.transform.rotation;
            }
        }

        /// <summary>
        /// How far the platform the KCC stood on has carried it since the last tick (its yaw turns the look too).
        /// </summary>
        private Vector3 PlatformDelta()
        {
            if (_ground == null || FindPlatform(_ground) == null)
            {
                return Vector3.zero;
            }

            Transform platform = _ground.transform;
            Quaternion turn = platform.rotation * Quaternion.Inverse(_groundRotation);
            _data.LookYaw = NormalizeAngle(_data.LookYaw + turn.eulerAngles.y);
            return platform.position + turn * (transform.position - _groundPosition) - transform.position;
        }

        /// <summary>
        /// The component of the ground's object that is a platform (implements the project's IPlatform).
        /// </summary>
        private static Component FindPlatform(Collider ground)
        {
            var components = new List<Component>();
            ground.GetComponentsInParent(false, components);
            return components.FirstOrDefault(c => c.GetType().GetInterfaces().Any(i => i.FullName == PluginNamespace + "IPlatform"));
        }

        private void RunStage<TStage>(List<IKCCProcessor> processors) where TStage : IKCCStage<TStage>
        {
            foreach (IKCCProcessor processor in processors)
            {
                if (processor is TStage stage)
                {
                    stage.Execute(stage, this, _data);
                }
            }
        }

        /// <summary>
        /// Calls a plugin interface of the project's (declared in src, out of this assembly's sight) on the
        /// processors that implement it.
        /// </summary>
        private void CallPlugins(List<IKCCProcessor> processors, string interfaceName, string methodName)
        {
            foreach (IKCCProcessor processor in processors)
            {
                Type type = processor.GetType();
                if (!s_pluginMethods.TryGetValue((type, interfaceName), out MethodInfo method))
                {
                    Type plugin = type.GetInterfaces().FirstOrDefault(i => i.FullName == PluginNamespace + interfaceName);
                    method = plugin?.GetMethod(methodName);
                    s_pluginMethods[(type, interfaceName)] = method;
                }

                method?.Invoke(processor, BindingFlags.DoNotWrapExceptions, null, new object[] { this, _data }, null);
            }
        }

        /// <summary>
        /// The processors of the KCC's object: the IKCCProcessor components under its NetworkObject's root.
        /// </summary>
        private List<IKCCProcessor> Processors()
        {
            if (_processors == null)
            {
                GameObject root = Object != null ? Object.gameObject : gameObject;
                _processors = root.GetComponentsInChildren<IKCCProcessor>(true).Where(p => p is IKCCProcessorHooks).ToList();
            }

            _processors.RemoveAll(p => p is UnityEngine.Object obj && obj == null);
            return _processors;
        }

        private void EnterProcessors()
        {
            if (_processorsEntered)
            {
                return;
            }

            _processorsEntered = true;
            foreach (IKCCProcessor processor in Processors())
            {
                NetworkRunner.Call(this, () => ((IKCCProcessorHooks)processor).OnEnter(this, _data));
            }
        }

        private static float NormalizeAngle(float angle) => Mathf.Repeat(angle + 180f, 360f) - 180f;
    }
}
