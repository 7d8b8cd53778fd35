/*
 * Runs a hinged door as a physics body that Fusion simulates on each peer, with one networked flag
 * deciding whether it may swing. When enabled, the door uses the Doors layer, its authored
 * constraints and a dynamic body. When disabled, it moves to the Default layer, gains frozen
 * rotation and turns kinematic. The state authority sets the flag and applies it at once, while
 * other peers apply it through the OnChangedRender callback. Rigidbody tuning runs in Awake and
 * again in Spawned.
 */
using Fusion;
using Fusion.Addons.Physics;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(NetworkObject))]
    [RequireComponent(typeof(NetworkRigidbody))]
    [RequireComponent(typeof(Rigidbody))]
    [RequireComponent(typeof(HingeJoint))]
    public sealed class PredictedHingeDoor : NetworkBehaviour
    {
        private const string WallLayer = "Default";
        private const string DoorsLayerName = "Doors";

        /// <summary>
        /// Caps how fast the door can spin; ConfigureRigidbody still clamps it to at least 1 if the
        /// attribute is bypassed.
        /// </summary>
        [Header("Physics")]
        [SerializeField]
        [Min(1f)]
        private float _maximumAngularVelocity = 20f;

        [SerializeField]
        [Range(1, 255)]
        private int _solverIterations = 12;

        [SerializeField]
        [Range(1, 255)]
        private int _solverVelocityIterations = 4;

        [SerializeField]
        private bool _wakeOnSpawn;

        [Header("State")]
        [SerializeField]
        private bool _enabledOnSpawn = true;

        /// <summary>
        /// Replicated so all peers agree; OnChangedRender calls OnEnabledChanged when the
        /// replicated value changes.
        /// </summary>
        [Networked]
        [OnChangedRender(nameof(OnEnabledChanged))]
        private NetworkBool IsEnabled { get; set; }

        private Rigidbody _rigidbody;
        private HingeJoint _hingeJoint;
        /// <summary>
        /// Constraints as authored, captured in Awake before anything changes them and restored
        /// each time the door is enabled.
        /// </summary>
        private RigidbodyConstraints _unlockedConstraints;

        public Rigidbody Rigidbody => _rigidbody;

        private void Awake()
        {
            _rigidbody = GetComponent<Rigidbody>();
            _hingeJoint = GetComponent<HingeJoint>();
            _unlockedConstraints = _rigidbody.constraints;

            ConfigureRigidbody();
        }

        public override void Spawned()
        {
            base.Spawned();

            // Marks the object as simulated on this peer too, so clients run the door's physics
            // locally instead of only receiving results.
            Runner.SetIsSimulated(Object, true);

            ConfigureRigidbody();
            ValidateSetup();

            if (HasStateAuthority)
            {
                // Only the state authority writes the initial value; other peers use the
                // replicated one in ApplyEnabledState.
                IsEnabled = _enabledOnSpawn;
            }

            ApplyEnabledState();

            if (_wakeOnSpawn)
            {
                _rigidbody.WakeUp();
            }
        }

        public void EnableDoor()
        {
            SetEnabled(true);
        }

        public void DisableDoor()
        {
            SetEnabled(false);
        }

        public void SetEnabled(bool isEnabled)
        {
            // Calls from peers without state authority are ignored.
            if (!HasStateAuthority) {
                return;
            }

            IsEnabled = isEnabled;
            // Applied directly here as well as through OnEnabledChanged.
            ApplyEnabledState();
        }

        private void OnEnabledChanged()
        {
            ApplyEnabledState();
        }

        private void ApplyEnabledState()
        {
            // Guards calls that arrive before Awake has cached the body.
            if (_rigidbody == null) {
                return;
            }

            gameObject.layer = IsEnabled ? LayerMask.NameToLayer(DoorsLayerName) : LayerMask.NameToLayer(WallLayer);
            _rigidbody.constraints = IsEnabled
                ? _unlockedConstraints
                : _unlockedConstraints | RigidbodyConstraints.FreezeRotation;
            
            if (IsEnabled)
            {
                _rigidbody.isKinematic = false;
                _rigidbody.WakeUp();
                return;
            }

            // Spin is cleared while the body is still non-kinematic, and the body is then made
            // kinematic so it holds its pose.
            _rigidbody.angularVelocity = Vector3.zero;
            _rigidbody.isKinematic = true;
        }

        private void ConfigureRigidbody()
        {
            if (_rigidbody == null) {
                return;
            }

            // Each value is floored at 1 regardless of what the inspector holds.
            _rigidbody.maxAngularVelocity = Mathf.Max(1f, _maximumAngularVelocity);
            _rigidbody.solverIterations = Mathf.Max(1, _solverIterations);
            _rigidbody.solverVelocityIterations = Mathf.Max(1, _solverVelocityIterations);
        }

        private void ValidateSetup()
        {
            if (_rigidbody.interpolation != RigidbodyInterpolation.None) {
                Debug.LogWarning(
                    $"{name}: Set Rigidbody Interpolate to None. Fusion should handle the visual interpolation.",
                    this);
            }

            // Treats an axis shorter than 0.01 (squared length 0.0001) as zero; the error is only
            // logged and setup continues.
            if (_hingeJoint.axis.sqrMagnitude <= 0.0001f) {
                Debug.LogError($"{name}: The HingeJoint axis is invalid.", this);
            }
        }
    }
}
