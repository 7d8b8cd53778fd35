/*
 * Drives the character's Animator from the kinematic character controller's state on each rendered
 * frame. On fixed network ticks, the state or input authority copies the controller's kinematic
 * and dynamic velocities into networked, smoothed properties, so every peer reads the same values
 * in Render. Render converts those velocities to local space and turns them into blend values. It
 * also sets the pitch, moving and crouching parameters, then runs a small grounded state machine
 * that outputs an integer state and fires a trigger when that state changes. Yaw is set separately
 * in LateUpdate from the change in the transform's heading between frames. Spawned must run before
 * Render, because Render reads the environment and crouch processors that Spawned caches.
 */
using Fusion;
using Fusion.Addons.KCC;
using Bralezo.Scripts.CharacterController.Abilities.Crouch;
using Bralezo.Scripts.CharacterController.Abilities.Interact;
using Bralezo.Scripts.Gameplay.Health;
using UnityEngine;

namespace Bralezo.Scripts.CharacterController
{
    public class ActorAnimatorController : ActorNetworkComponent
    {
        private static readonly int HorizontalMovement = Animator.StringToHash("HorizontalMovement");
        private static readonly int ForwardMovement = Animator.StringToHash("ForwardMovement");
        private static readonly int VerticalMovement = Animator.StringToHash("VerticalMovement");
        private static readonly int Moving = Animator.StringToHash("Moving");
        private static readonly int Crouching = Animator.StringToHash("Crouching");
        private static readonly int ActorType = Animator.StringToHash("ActorType");
        private static readonly int GroundedStateChanged = Animator.StringToHash("GroundedStateChanged");
        private static readonly int GroundedState = Animator.StringToHash("GroundedState");
        private static readonly int Pitch = Animator.StringToHash("Pitch");
        private static readonly int Yaw = Animator.StringToHash("Yaw");

        [SerializeField] Animator _animator;
        [SerializeField] KCC _kcc;

        [SerializeField, Tooltip("Sets the ActorType parameter.")]
        int _actorType;

        /// <summary>
        /// Seconds after leaving the ground during which the grounded state stays at 1 before it
        /// becomes 2.
        /// </summary>
        [SerializeField] float _leftGroundStateTime;
        /// <summary>
        /// Seconds after touching the ground during which the state stays at 3 before it returns to
        /// 0.
        /// </summary>
        [SerializeField] float _landedStateTime;

        [SerializeField, Networked, Smoothed, HideInInspector]
        float AnimationYaw { get; set; }


        /// <summary>
        /// Grounded state and grounded flag from the previous Render; SetGroundedState compares
        /// against these to reset its timer and to decide whether to fire the change trigger.
        /// </summary>
        int _lastRenderedGroundedState;
        bool _lastRenderedGrounded;
        /// <summary>
        /// Time spent in the current grounded or airborne phase; it is reset to zero on the frame
        /// the grounded flag flips.
        /// </summary>
        float _currentGroundedStateTime;
        float _lastRenderedYaw;

        [Networked, Smoothed, HideInInspector]
        private Vector3 NetworkedKinematicVelocity { get; set; }
        
        [Networked, Smoothed, HideInInspector]
        private Vector3 NetworkedDynamicVelocity { get; set; }

        /// <summary>
        /// Divisor for the horizontal and forward blend values: at 14, a local forward speed of 7
        /// gives ForwardMovement 0.5.
        /// </summary>
        [SerializeField]
        private float _maxKinematicSpeed = 14.0f;

        EnvironmentProcessor _environmentProcessor;
        CrouchProcessor _crouchProcessor;
        ActorInteractAbility _interactAbility;

        public Animator Animator => _animator;
	
        public override void Spawned()
        {
            _environmentProcessor = _kcc.GetProcessor<EnvironmentProcessor>();
            _crouchProcessor = _kcc.GetProcessor<CrouchProcessor>();
            _interactAbility = GetComponent<ActorInteractAbility>();
        }

        public override void FixedUpdateNetwork()
        {
            // Fixed tick updated state variables.
            if (HasStateAuthority || HasInputAuthority)
            {
                // Only peers with authority write these values; proxies receive the replicated
                // values, smoothed between ticks.
                NetworkedKinematicVelocity = _kcc.Data.KinematicVelocity;
                NetworkedDynamicVelocity = _kcc.Data.DynamicVelocity;
            }
        }

        public override void Render()
        {                
            _animator.SetInteger(ActorType, _actorType);
            

            // Local space makes x the sideways component and z the forward component relative to
            // the character's facing, whatever its world rotation.
            Vector3 localKinematicVelocity = transform.InverseTransformDirection(NetworkedKinematicVelocity);
            Vector3 localDynamicVelocity = transform.InverseTransformDirection(NetworkedDynamicVelocity);

            // The 0.05 damp time eases the parameter toward its target instead of snapping to it.
            _animator.SetFloat(HorizontalMovement, localKinematicVelocity.x / _maxKinematicSpeed, 0.05f, Time.deltaTime);
            _animator.SetFloat(ForwardMovement, localKinematicVelocity.z / _maxKinematicSpeed, 0.05f, Time.deltaTime);

            // Fake Jump effect here
            _animator.SetFloat(VerticalMovement, localDynamicVelocity.y / _environmentProcessor.KinematicSpeed);

            _animator.SetFloat(Pitch, _kcc.Data.LookPitch);
            var horizontalVelocity = new Vector2(localKinematicVelocity.x, localKinematicVelocity.z);
            // Moving needs both a non-negligible horizontal speed and a living actor, so a
            // non-alive actor never reports Moving, even while its velocity is nonzero.
            _animator.SetBool(Moving, !horizontalVelocity.IsAlmostZero() && Actor.LifeStatus.LifeState == LifeState.Alive);
            // If the crouch processor is missing, the null-conditional result is null, which is
            // not equal to true, so Crouching stays false.
            _animator.SetBool(Crouching, _crouchProcessor?.IsCrouching == true);

            SetGroundedState();
        }

        void LateUpdate()
        {
            SetYaw();
        }
        
        [SerializeField] private float _yawDamping;

        float _previousTransformYaw;
        
        /// <summary>
        /// Gives the animator the change in heading since the previous LateUpdate, damped by
        /// _yawDamping. Mathf.DeltaAngle takes the shortest signed difference, so turning from 359
        /// to 1 degrees yields 2 rather than -358.
        /// </summary>
        void SetYaw()
        {
            float transformYaw = transform.eulerAngles.y;
            float yawDifference = Mathf.DeltaAngle(_previousTransformYaw, transformYaw);
            _animator.SetFloat(Yaw, yawDifference, _yawDamping, Time.deltaTime);
            _previousTransformYaw = transformYaw;
        }

        /// <summary>
        /// Maps the grounded flag plus elapsed time into four states: 3 just landed, 0 grounded, 1
        /// just left the ground, 2 airborne. Example with _landedStateTime 0.2: the landing frame
        /// resets the timer to 0, giving 3; once 0.2 seconds of frame time have accumulated, the
        /// state becomes 0.
        /// </summary>
        void SetGroundedState()
        {
            bool grounded = _kcc.Data.IsGrounded;
            if (grounded != _lastRenderedGrounded)
            {
                // On the frame the flag flips, the timer starts at zero without adding that
                // frame's delta time.
                _currentGroundedStateTime = 0;
            }
            else
            {
                _currentGroundedStateTime += Time.deltaTime;
            }

            int groundedState = 0;
            if (grounded)
            {
                if (_currentGroundedStateTime < _landedStateTime)
                {
                    groundedState = 3; // Landed
                }
                else
                {
                    groundedState = 0; // Grounded
                }
            }
            else
            {
                if (_currentGroundedStateTime < _leftGroundStateTime)
                {
                    groundedState = 1; // Leaving ground
                }
                else
                {
                    groundedState = 2; // Has left ground
                }
            }
            _animator.SetInteger(GroundedState, groundedState);

            // The trigger fires only when the state changes, not every frame. The stored state
            // updates immediately, so the next frame compares against the new value.
            if (groundedState != _lastRenderedGroundedState)
            {
                _animator.SetTrigger(GroundedStateChanged);
                _lastRenderedGroundedState = groundedState;
            }

            _lastRenderedGrounded = grounded;
        }
    }
}
