/*
 * Drives a networked skull ball that a player controls after their main character has died. It
 * links the skull to its owning player's name, location, first-person view and voice, and it rolls
 * and jumps the ball from that player's networked input. Every network tick, FixedUpdateNetwork
 * configures the rigidbody once. Then, on peers with state or input authority, it either
 * accelerates and spins the ball toward a camera-relative direction or brakes it, and then handles
 * the jump. InitializeMovement must run on state authority first, since movement is skipped until
 * InputPlayer is valid. The captured yaw origin makes all camera yaw relative to the yaw at spawn.
 */
using System.Linq;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.CharacterController.Abilities.Jump;
using Bralezo.Scripts.CharacterController.Detectables;
using Bralezo.Scripts.Audio;
using Bralezo.Scripts.Audio.VoiceChat;
using Bralezo.Scripts.Gameplay.Characters.FirstPersonView;
using Bralezo.Scripts.Gameplay.Inventory;
using Bralezo.Scripts.Gameplay.Locations;
using Bralezo.Scripts.Utils.Configuration;
using Bralezo.Scripts.Utils.Extensions;
using Fusion;
using Photon.Voice.Fusion;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters.Skull
{
    [RequireComponent(typeof(Item))]
    public class PlayerSkull : NetworkBehaviour, IDetectableObjectDelegate
    {
        /// <summary>
        /// Target spin for full input; with the defaults (1.5 against a cap of 2.5) the cap in
        /// ApplyRolling only matters if this is raised above _maxAngularSpeed.
        /// </summary>
        [SerializeField]
        [Min(0)]
        [Tooltip("Target roll speed while moving, in radians per second.")]
        private float _rollAngularSpeed = 1.5f;

        [SerializeField]
        [Min(0)]
        [Tooltip("How quickly rolling follows the movement direction.")]
        private float _rollControl = 4f;

        [SerializeField]
        [Min(0.1f)]
        [Tooltip("Maximum angular speed commanded by player input. Slopes and impacts can exceed this.")]
        private float _maxAngularSpeed = 2.5f;

        [SerializeField]
        [Min(0)]
        [Tooltip("How quickly rolling slows when no movement key is held.")]
        private float _angularDamping = 12f;

        /// <summary>
        /// Used as an exponential decay rate per second in ApplyMovementBraking, not as a fraction
        /// removed per tick.
        /// </summary>
        [SerializeField]
        [Min(0)]
        [Tooltip("How quickly horizontal movement slows when no movement key is held.")]
        private float _movementStopDamping = 12f;

        [SerializeField]
        [Min(0)]
        private float _moveAcceleration = 4f;

        [SerializeField]
        [Min(0)]
        private float _maxMoveSpeed = 1.5f;

        [SerializeField]
        [Min(0)]
        [Tooltip("Upward impulse applied when jump is pressed while grounded.")]
        private float _jumpImpulse = 2f;

        /// <summary>
        /// Extra ray length below the bottom of the collider bounds; IsGrounded adds a 0.03 start
        /// offset on top.
        /// </summary>
        [SerializeField]
        [Min(0)]
        private float _groundCheckDistance = 0.12f;
        [SerializeField]
        private Transform _playerCameraAnchor;

        [SerializeField]
        private Transform _rotateWithCameraAnchorParent;

        [SerializeField]
        private Transform _playerVoiceAnchor;
        [SerializeField]
        private EyesLookAt _eyesLookAt;

        [SerializeField]
        private SalsaVoiceAnalysisValueGetter _salsaGetter;

        [SerializeField]
        private LayerMaskVariable _groundCheckLayerMask;

        /// <summary>
        /// Voice speaker taken from the player and attached to this skull; it is reattached to its
        /// default in Despawned.
        /// </summary>
        private FmodVoiceSpeaker _activeSpeaker;

        /// <summary>
        /// Set once ConfigurePhysics has applied its rigidbody settings, so they are not reapplied
        /// every tick.
        /// </summary>
        private bool _physicsConfigured;

        /// <summary>
        /// Jump button state from the previous processed tick; comparing against it makes a jump
        /// fire only on the press edge.
        /// </summary>
        [Networked] private NetworkBool JumpButtonWasPressed { get; set; }
        /// <summary>
        /// Player look yaw at the moment movement was initialized; camera yaw is measured relative
        /// to it.
        /// </summary>
        [Networked] private float LookYawOrigin { get; set; }
        /// <summary>
        /// Player whose input moves the ball; until state authority sets it, FixedUpdateNetwork
        /// does nothing past physics setup.
        /// </summary>
        [Networked] private PlayerActor InputPlayer { get; set; }
        public PlayerActor Player { get; private set; }
        public Item Item { get; private set; }

        public Transform PlayerCameraAnchor => _playerCameraAnchor;
        public Transform RotateWithCameraAnchorParent => _rotateWithCameraAnchorParent;
        public Transform PlayerVoiceAnchor => _playerVoiceAnchor;

        private void Awake()
        {
            Item = GetComponent<Item>();
            // Kept off until AssignPlayer gives it the player's voice extractors.
            _salsaGetter.enabled = false;
            Item.Location.Subscribe(OnItemLocationChanged, true);
            // Only solid colliders, inactive ones included; IsGrounded later skips any that are
            // disabled.
            _colliders = GetComponentsInChildren<Collider>(true).Where(x => !x.isTrigger).ToArray();
        }

        public override void Despawned(NetworkRunner runner, bool hasState)
        {
            if (_activeSpeaker != null)
            {
                _activeSpeaker.ReattachToDefault();
            }
        }

        /// <summary>
        /// Mirrors the skull's location onto its player, so wherever the skull is carried, the
        /// player counts as being there.
        /// </summary>
        private void OnItemLocationChanged(Location location)
        {
            if (!Player.IsValidNetworkObject())
            {
                return;
            }

            Player.Location.Set(location);
        }

        public bool CanBeDetected(ActorController actor)
        {
            // Keeps the owning player from detecting their own skull.
            return actor != Player;
        }

        public void UpdateDetectableObjectContextInfo(DetectableObjectContextInfo contextInfo)
        {
            if (Player != null)
            {
                contextInfo.DisplayName = Player.PlayerName.Value;
            }
        }

        public void AssignPlayer(PlayerActor player)
        {
            Player = player;
            
            // Only the local player's skull gets the first-person view setup applied to its
            // visual.
            if (Player == GameManager.LocalPlayer)
            {
                ItemVisualPivotSetter itemVisualPivotSetter = GetComponent<ItemVisualPivotSetter>();
                Player.GetComponent<FirstPersonViewConfigurator>().Apply(itemVisualPivotSetter.VisualTransform.gameObject);
            }

            _salsaGetter.RecorderExtractor = player.GetComponentInChildren<RecorderAnalysisValueExtractor>();
            _salsaGetter.FmodAnalysisValueExtractor = player.GetComponentInChildren<FmodAnalysisValueExtractor>();
            _salsaGetter.VoiceNetworkObject = player.GetComponentInChildren<VoiceNetworkObject>();
            _salsaGetter.enabled = true;

            // The speaker is attached only once, so calling this again for the same skull does not
            // reattach it.
            if (_activeSpeaker == null)
            {
                _activeSpeaker = player.GetComponentInChildren<FmodVoiceSpeaker>();
                _activeSpeaker.AttachTo(gameObject, Item.RigidBody, PlayerVoiceAnchor);
            }
        }

        public void RespawnPlayer(Vector3 position, Quaternion rotation)
        {
            if (Player == null)
            {
                return;
            }

            Player.SetPosition(position);
            Player.SetRotation(rotation);
            // Despawning is not done here; the player is only moved and asked to become alive, and
            // the skull controller reacts to that life state change.
            Player.LifeStatus.RequestLifeStateChange(Object, Health.LifeState.Alive, 1f);
        }

        public void LookAt(Vector3 lookAtPoint)
        {
            _eyesLookAt.LookAtPoint = lookAtPoint;
        }

        public void InitializeMovement(PlayerActor player)
        {
            // Only state authority writes these networked values; other peers receive them.
            if (!HasStateAuthority)
            {
                return;
            }
            InputPlayer = player;
            LookYawOrigin = player.Input.CurrentInput.LookRotation.y;
        }
        
        public Quaternion GetCameraLookRotation(Vector2 lookRotation)
        {
            // DeltaAngle gives the shortest signed difference. For an origin of 170 and a yaw of
            // -170, it returns 20 rather than -340.
            float yaw = Mathf.DeltaAngle(LookYawOrigin, lookRotation.y);
            return Quaternion.Euler(lookRotation.x, yaw, 0f);
        }

        /// <summary>
        /// Sets the anchor parent to the given rotation while orbiting it around the voice anchor
        /// (or this transform), so the visual turns in place instead of around its own pivot.
        /// </summary>
        public void SetCameraVisualRotation(Quaternion rotation)
        {
            if (_rotateWithCameraAnchorParent == null)
            {
                return;
            }

            Vector3 pivot = _playerVoiceAnchor != null ? _playerVoiceAnchor.position : transform.position;
            Quaternion rotationDelta = rotation * Quaternion.Inverse(_rotateWithCameraAnchorParent.rotation);
            // Rotates the parent's offset from the pivot by the same change as its rotation, which
            // keeps the pivot fixed in the world.
            _rotateWithCameraAnchorParent.position = pivot + rotationDelta * (_rotateWithCameraAnchorParent.position - pivot);
            _rotateWithCameraAnchorParent.rotation = rotation;
        }

        public override void FixedUpdateNetwork()
        {
            if (Item == null || Item.RigidBody == null)
            {
                return;
            }

            // Runs before the authority check, so every peer gets the same rigidbody setup.
            ConfigurePhysics();

            // Only the host and the owning client simulate movement; proxies just receive the
            // synced state.
            if (!HasStateAuthority && !HasInputAuthority)
            {
                return;
            }

            if (!InputPlayer.IsValidNetworkObject())
            {
                return;
            }

            ActorNetworkInput input = InputPlayer.Input.CurrentInput;

            // While carried or kinematic, forces are skipped. Clearing the edge flag means that a
            // jump button held through this time acts as a fresh press on the first free, grounded
            // tick.
            if (Item.IsHeld || Item.RigidBody.isKinematic)
            {
                JumpButtonWasPressed = false;
                return;
            }

            Vector2 moveInput = Vector2.ClampMagnitude(input.MoveDirection, 1f);
            // A squared magnitude of 0.0001 is a stick deflection of 0.01, which counts as no
            // input.
            if (moveInput.sqrMagnitude > 0.0001f)
            {
                ApplyMovement(moveInput, input.LookRotation);
                // New input re-enables braking, which ApplyMovementBraking may have suppressed
                // after the ball left the ground.
                _isBrakingSuppressed = false;
            }
            else
            {
                // Braking for a tick with no input.
                ApplyMovementBraking();
            }

            ProcessJumpInput(input);
        }

        private void ApplyMovement(Vector2 moveInput, Vector2 lookRotation)
        {
            // The look rotation is combined with the ball's own rotation, so the directions follow
            // the rolling body as well as the look input.
            Quaternion cameraRotation = Item.RigidBody.rotation * GetCameraLookRotation(lookRotation);
            Vector3 moveDirection = GetCameraRelativeMoveDirection(cameraRotation, moveInput, lookRotation.y);
            float inputStrength = moveInput.magnitude;

            ApplyRolling(moveDirection, inputStrength);

            // Acceleration scales with stick deflection, so a half-tilted stick pushes at half the
            // rate (2 instead of 4 with defaults).
            Item.RigidBody.AddForce(moveDirection * (_moveAcceleration * inputStrength), ForceMode.Acceleration);
            // Clamped right after the push, so input alone can never raise horizontal speed above
            // _maxMoveSpeed.
            LimitHorizontalSpeed();
        }

        private void ApplyRolling(Vector3 moveDirection, float inputStrength)
        {
            // Up crossed with the heading gives the axis to roll forward on; for a heading of
            // (0,0,1) it is (1,0,0).
            Vector3 rollAxis = Vector3.Cross(Vector3.up, moveDirection).normalized;
            // Full input with defaults gives min(1.5, 2.5) = 1.5 rad/s.
            float targetAngularSpeed = Mathf.Min(_rollAngularSpeed * inputStrength, _maxAngularSpeed);
            Vector3 targetAngularVelocity = rollAxis * targetAngularSpeed;
            // Torque is proportional to the gap between target and current spin. Fast spin from a
            // slope is pulled back toward the target while input is held.
            Vector3 torque = (targetAngularVelocity - Item.RigidBody.angularVelocity) * _rollControl;

            Item.RigidBody.AddTorque(torque, ForceMode.Acceleration);
        }

        private void LimitHorizontalSpeed()
        {
            // Only the horizontal part is limited, so falling and jump speed are untouched.
            Vector3 horizontalVelocity = Vector3.ProjectOnPlane(Item.RigidBody.linearVelocity, Vector3.up);
            if (horizontalVelocity.sqrMagnitude <= _maxMoveSpeed * _maxMoveSpeed)
            {
                return;
            }

            Vector3 verticalVelocity = Vector3.Project(Item.RigidBody.linearVelocity, Vector3.up);
            // For example, (3, v, 4) at speed 5 with a cap of 1.5 becomes (0.9, v, 1.2), with the
            // heading and vertical part kept.
            Item.RigidBody.linearVelocity = verticalVelocity + horizontalVelocity.normalized * _maxMoveSpeed;
        }

        // Stops the ball from coasting once the player releases the movement keys.
        // Only applied while grounded so a jump keeps its horizontal momentum.
        private void ApplyMovementBraking()
        {
            // Once the ball is airborne, braking stays suppressed, even after landing, until new
            // move input or a jump clears the flag.
            if (!IsGrounded() || _isBrakingSuppressed)
            {
                _isBrakingSuppressed = true;
                return;
            }

            float deltaTime = Runner.DeltaTime;
            // Frame-rate-independent decay. At a tick of 0.02 s and a rate of 12, the factor is
            // exp(-0.24) ≈ 0.79 per tick.
            float angularFactor = Mathf.Exp(-_angularDamping * deltaTime);
            float movementFactor = Mathf.Exp(-_movementStopDamping * deltaTime);

            Item.RigidBody.angularVelocity *= angularFactor;

            Vector3 velocity = Item.RigidBody.linearVelocity;
            Vector3 horizontal = Vector3.ProjectOnPlane(velocity, Vector3.up) * movementFactor;
            Vector3 vertical = Vector3.Project(velocity, Vector3.up);

            Item.RigidBody.linearVelocity = horizontal + vertical;
        }

        private void ProcessJumpInput(ActorNetworkInput input)
        {
            // The jump button id comes from the player's JumpProcessor; without one, the skull
            // cannot jump.
            JumpProcessor jumpProcessor = InputPlayer.GetComponentInChildren<JumpProcessor>(true);
            if (jumpProcessor == null)
            {
                return;
            }

            bool jumpButtonIsPressed = input.Actions.IsSet(jumpProcessor.JumpButtonId);
            // A jump needs a fresh press and ground under the ball; holding the button does not
            // repeat it.
            if (jumpButtonIsPressed && !JumpButtonWasPressed && IsGrounded())
            {
                // An impulse of 2 adds 2 divided by the rigidbody mass to the upward speed.
                Item.RigidBody.AddForce(Vector3.up * _jumpImpulse, ForceMode.Impulse);
                _isBrakingSuppressed = false;
            }

            // Stored in a networked property, so the edge check stays consistent across
            // resimulated ticks.
            JumpButtonWasPressed = jumpButtonIsPressed;
        }

        private Vector3 GetCameraRelativeMoveDirection(Quaternion cameraRotation, Vector2 moveInput, float lookYaw)
        {
            Vector3 cameraForward = cameraRotation * Vector3.forward;
            Vector3 forward = Vector3.ProjectOnPlane(cameraForward, Vector3.up);

            // Looking straight up or down leaves no horizontal forward, so
            // derive the heading from another camera axis instead.
            if (forward.sqrMagnitude < 0.0001f)
            {
                // The camera's right axis stays horizontal at a vertical pitch; up crossed...
                // right crossed with up gives a forward at right angles to it.
                Vector3 fallbackRight = Vector3.ProjectOnPlane(cameraRotation * Vector3.right, Vector3.up);
                if (fallbackRight.sqrMagnitude > 0.0001f)
                {
                    forward = Vector3.Cross(fallbackRight.normalized, Vector3.up);
                }
                else
                {
                    // Last resort: a heading built from the look yaw, kept within 180 degrees of
                    // the origin.
                    float fallbackYaw = LookYawOrigin + Mathf.DeltaAngle(LookYawOrigin, lookYaw);
                    forward = Quaternion.Euler(0f, fallbackYaw, 0f) * Vector3.forward;
                }
            }

            forward.Normalize();
            Vector3 right = Vector3.Cross(Vector3.up, forward).normalized;

            // Rotate the input by the camera's roll around the view direction
            // so movement follows the on-screen axes.
            Vector3 cameraUp = Vector3.ProjectOnPlane(Vector3.up, cameraForward);
            // Despite its name, this is the camera's up axis flattened onto the view plane; its
            // signed angle from world up is the roll.
            Vector3 cameraRight = Vector3.ProjectOnPlane(cameraRotation * Vector3.up, cameraForward);
            float rollRadians = (cameraUp.sqrMagnitude > 0.0001f && cameraRight.sqrMagnitude > 0.0001f)
                ? Vector3.SignedAngle(cameraUp, cameraRight, cameraForward) * Mathf.Deg2Rad
                : 0f;

            float sinRoll = Mathf.Sin(rollRadians);
            float cosRoll = Mathf.Cos(rollRadians);

            // A standard 2D rotation of the stick vector by the roll angle; for zero roll, the
            // input passes through unchanged.
            float horizontalInput = moveInput.x * cosRoll - moveInput.y * sinRoll;
            float verticalInput = moveInput.x * sinRoll + moveInput.y * cosRoll;

            Vector3 moveDirection = right * horizontalInput + forward * verticalInput;

            // If the rotated input still cancels out, it falls back to a yaw-only heading.
            if (moveDirection.sqrMagnitude < 0.0001f)
            {
                float fallbackYaw = LookYawOrigin + Mathf.DeltaAngle(LookYawOrigin, lookYaw);
                moveDirection = Quaternion.Euler(0f, fallbackYaw, 0f) * new Vector3(moveInput.x, 0f, moveInput.y);
            }

            return moveDirection.normalized;
        }

        private void ConfigurePhysics()
        {
            if (_physicsConfigured)
            {
                return;
            }

            Rigidbody rigidBody = Item.RigidBody;
            if (rigidBody == null)
            {
                return;
            }

            // With the default max of 2.5, this gives max(12, 10) = 12. The rigidbody can spin
            // well above the input cap from slopes and impacts.
            rigidBody.maxAngularVelocity = Mathf.Max(12f, _maxAngularSpeed * 4f);
            // Built-in angular damping is turned off; spin is slowed only by ApplyMovementBraking.
            rigidBody.angularDamping = 0f;

            SphereCollider sphereCollider = GetComponentInChildren<SphereCollider>();
            if (sphereCollider != null)
            {
                // Puts the centre of mass at the sphere's centre, in rigidbody space, so the ball
                // rolls evenly around its collider. The inertia tensor is then recomputed to
                // match.
                rigidBody.centerOfMass = rigidBody.transform.InverseTransformPoint(sphereCollider.transform.TransformPoint(sphereCollider.center));
                rigidBody.ResetInertiaTensor();
            }

            _physicsConfigured = true;
        }
        
        private Collider[] _colliders;
        private bool _isBrakingSuppressed;

        /// <summary>
        /// Casts down from just above the bottom of the combined collider bounds. It returns true
        /// on the first hit on another object whose surface is flatter than 60 degrees.
        /// </summary>
        private bool IsGrounded()
        {
            Bounds groundBounds = default;
            bool foundCollider = false;

            foreach (Collider col in _colliders)
            {
                if (!col.enabled)
                    continue;

                if (!foundCollider)
                {
                    groundBounds = col.bounds;
                    foundCollider = true;
                }
                else
                {
                    groundBounds.Encapsulate(col.bounds);
                }
            }
            // With no enabled solid colliders, the skull never counts as grounded.
            if (!foundCollider)
                return false;

            // The ray starts 0.03 above the lowest point, so it does not begin inside the floor.
            Vector3 rayStart = new Vector3(
                groundBounds.center.x,
                groundBounds.min.y + 0.03f,
                groundBounds.center.z
            );

            // With defaults, this reaches 0.12 below the bottom of the bounds.
            float rayDistance = _groundCheckDistance + 0.03f;
            RaycastHit[] hits = Physics.RaycastAll(rayStart, Vector3.down, rayDistance, _groundCheckLayerMask.Value,  QueryTriggerInteraction.Ignore);
            foreach (RaycastHit hit in hits)
            {
                // Hits on the skull's own colliders are skipped, so the ball cannot stand on
                // itself.
                if (hit.collider.transform.IsChildOf(transform))
                    continue;

                if (hit.collider.transform == transform)
                    continue;

                // A normal with y above 0.5 means the slope is under 60 degrees; steeper walls do
                // not count as ground.
                if (hit.normal.y > 0.5f)
                    return true;
            }

            return false;
        }
    }
}
