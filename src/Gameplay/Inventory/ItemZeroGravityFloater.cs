/*
 * Makes an item hover at a randomly chosen height above the ground while it is flagged as floating
 * and lies free, meaning not held and not kinematic. It does this by turning off gravity and
 * pushing the rigidbodies with a damped, clamped spring. StartFloating and StopFloating set the
 * networked flag; calls made before Spawned are stored and applied once the object spawns. Each
 * network tick every peer toggles gravity, but only the state authority samples the ground,
 * applies velocity friction and adds the correction force. A ground sample is reused until the
 * centre of mass moves past the recheck distance.
 */
using Fusion;
using Bralezo.Scripts.Utils.Configuration;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Inventory
{
    [RequireComponent(typeof(Item))]
    public class ItemZeroGravityFloater : NetworkBehaviour
    {
        [Tooltip("This is the rigidbody that the forces will be applied to.")]
        [SerializeField]
        private Rigidbody _mainRigibody;
        [Tooltip("These rigibbodies will also be set to not use gravity, but they will not have forces applied to them.")]
        [SerializeField]
        private Rigidbody[] _additionalRigidbodies;
        [SerializeField]
        private bool _useItemRigidbody = true;
        [SerializeField]
        private float _minTargetHeightOffGround = 0.8f;
        [SerializeField]
        private float _maxTargetHeightOffGround = 1.2f;
        [Tooltip("Will be added to the target height when checking for ground")]
        [SerializeField]
        private float _groundCheckExtraDistance = 2f;
        [Tooltip("Will only do a new ground check when the target has moved this amount of distance")]
        [SerializeField]
        private float _groundRecheckDistance = 0.25f;
        [SerializeField]
        private float _springStrength = 40f;
        [SerializeField]
        private float _springDamping = 8f;
        [SerializeField]
        private float _maxVerticalAcceleration = 25f;
        [Tooltip("Limits how strongly the floater pushes downward so items settle more gently from above")]
        [SerializeField]
        private float _maxDownwardAcceleration = 4f;
        [Tooltip("Maximum horizontal friction applied while floating")]
        [SerializeField]
        private float _horizontalVelocityFriction = 2.5f;
        [Tooltip("Horizontal speed at which maximum friction is reached")]
        [SerializeField]
        private float _horizontalFullFrictionSpeed = 4f;
        [Tooltip("Maximum vertical friction applied while floating")]
        [SerializeField]
        private float _verticalVelocityFriction = 1.5f;
        [Tooltip("Vertical speed at which maximum friction is reached")]
        [SerializeField]
        private float _verticalFullFrictionSpeed = 3f;
        [Tooltip("Extra upward friction added per unit the item is above its target height")]
        [SerializeField]
        private float _upwardOvershootFrictionMultiplier = 2f;
        [SerializeField]
        private LayerMaskVariable _groundLayer;
        [SerializeField]
        private bool _drawGizmos = true;

        /// <summary>
        /// Replicated flag that every peer reads to decide whether gravity is disabled. Forces are
        /// added only on the state authority.
        /// </summary>
        [Networked]
        public bool IsFloating { get; private set; }

        /// <summary>
        /// Height above the ground the item settles at. The state authority picks it at random
        /// between the min and max fields whenever floating starts.
        /// </summary>
        [Networked]
        public float CurrentTargetHeightOffGround { get; set; }

        private Item _item;
        private Rigidbody _rigidBody;
        /// <summary>
        /// Ground-sample cache. _hasCachedGroundHit stays true after a later raycast misses, so the
        /// last found target keeps being used until ResetGroundCache runs.
        /// </summary>
        private bool _hasLastGroundCheckPosition;
        private Vector3 _lastGroundCheckPosition;
        private bool _hasLastGroundCheckHit;
        private bool _hasCachedGroundHit;
        private float _cachedGroundDistance;
        /// <summary>
        /// Stored as a world-space Y (ground Y plus target height), so the target stays fixed while
        /// the item drifts sideways until the next resample.
        /// </summary>
        private float _cachedTargetWorldY;
        private bool _hasSpawned = false;
        /// <summary>
        /// Floating requests that arrive before Spawned cannot write networked properties yet, so
        /// only the latest one is kept here and applied in Spawned.
        /// </summary>
        private bool _hasPendingFloatingState;
        private bool _pendingFloatingState;

        private void Awake()
        {
            // _item must be assigned first because GetMainRigidbody reads
            // _item.NetworkedRigidbody.
            _item = GetComponent<Item>();
            _rigidBody = GetMainRigidbody();
        }

        public override void Spawned()
        {
            _hasSpawned = true;

            if (_hasPendingFloatingState)
            {
                ApplyFloatingState(_pendingFloatingState);
                _hasPendingFloatingState = false;
            }
        }

        public override void Despawned(NetworkRunner runner, bool hasState)
        {
            _hasSpawned = false;
            // Dropping a pending request here stops a stale StartFloating from being applied on a
            // later spawn.
            _hasPendingFloatingState = false;
        }

        internal void StartFloating() => SetFloatingState(true);

        internal void StopFloating() => SetFloatingState(false);

        public override void FixedUpdateNetwork()
        {
            if (_rigidBody == null)
            {
                return;
            }

            // When the item is held, kinematic or not floating, the check fails and gravity is
            // switched back on.
            bool shouldSimulateFloating = IsFloating && !_item.IsHeld && !_rigidBody.isKinematic;

            // Runs on every peer, not only the authority, so local gravity always follows the
            // replicated flag.
            SetGravityState(!shouldSimulateFloating);

            if (!shouldSimulateFloating || !HasStateAuthority)
            {
                return;
            }

            SimulateFloating();
        }

        private void SimulateFloating()
        {
            float targetHeightAboveGround = CurrentTargetHeightOffGround;
            // Example: a target of 1.0 plus the default extra 2 casts 3 m down from the centre of
            // mass; ground farther away than that counts as a miss.
            float castDistance = targetHeightAboveGround + _groundCheckExtraDistance;
            Vector3 rayOrigin = _rigidBody.worldCenterOfMass;
            RefreshGroundSampleIfNeeded(rayOrigin, castDistance, targetHeightAboveGround);

            // Friction runs every tick before the spring force, even when no ground has been found
            // yet.
            ApplyFloatingVelocityFriction(rayOrigin.y);

            // With a cached hit the spring pulls toward the target. With no hit since floating
            // began, the item sinks at the gentle downward limit until ground comes within cast
            // range.
            if (_hasCachedGroundHit)
            {
                float correctionAcceleration = CalculateCorrectionAcceleration(rayOrigin.y);
                ApplyForceToFloatingRigidbodies(Vector3.up * correctionAcceleration, ForceMode.Acceleration);
                return;
            }

            ApplyForceToFloatingRigidbodies(Vector3.down * _maxDownwardAcceleration, ForceMode.Acceleration);
        }

        private void SetFloatingState(bool shouldFloat)
        {
            if (!_hasSpawned)
            {
                _hasPendingFloatingState = true;
                _pendingFloatingState = shouldFloat;
                return;
            }

            ApplyFloatingState(shouldFloat);
        }

        private void ApplyFloatingState(bool shouldFloat)
        {
            // Ignoring repeated calls keeps the current target height and ground cache when
            // StartFloating is called while already floating.
            if (IsFloating == shouldFloat)
            {
                return;
            }

            IsFloating = shouldFloat;
            // Clearing the cache forces the first simulated tick to raycast afresh instead of
            // reusing a target from an earlier float.
            ResetGroundCache();

            if (shouldFloat && HasStateAuthority)
            {
                CurrentTargetHeightOffGround = GetRandomTargetHeight();
            }
        }

        private void RefreshGroundSampleIfNeeded(Vector3 rayOrigin, float castDistance, float targetHeight)
        {
            if (!ShouldRefreshGroundSample(rayOrigin))
            {
                return;
            }

            _hasLastGroundCheckPosition = true;
            _lastGroundCheckPosition = rayOrigin;
            // Only colliders on the ground layer count, and trigger colliders are ignored.
            _hasLastGroundCheckHit = Physics.Raycast(
                rayOrigin,
                Vector3.down,
                out RaycastHit hit,
                castDistance,
                _groundLayer.Value,
                QueryTriggerInteraction.Ignore);

            if (_hasLastGroundCheckHit)
            {
                _hasCachedGroundHit = true;
                _cachedGroundDistance = hit.distance;
                // Example: origin Y 5.0 with hit distance 3.8 gives ground Y 1.2, and a target
                // height of 1.0 then gives a target world Y of 2.2.
                float groundY = rayOrigin.y - hit.distance;
                _cachedTargetWorldY = groundY + targetHeight;
            }
        }

        private bool ShouldRefreshGroundSample(Vector3 rayOrigin)
        {
            if (!_hasLastGroundCheckPosition)
            {
                return true;
            }

            float sqrDistanceMoved = (rayOrigin - _lastGroundCheckPosition).sqrMagnitude;
            // Squared distances avoid a square root; the default 0.25 compares against 0.0625. The
            // 0.01 floor makes a zero or negative setting resample only after 1 cm of movement
            // rather than every tick.
            float clampedRecheckDistance = Mathf.Max(0.01f, _groundRecheckDistance);
            return sqrDistanceMoved >= clampedRecheckDistance * clampedRecheckDistance;
        }

        private float CalculateCorrectionAcceleration(float currentWorldY)
        {
            // Example with the defaults: target 2.2, current 2.0 and upward speed 0.5 give 0.2*40
            // - 0.5*8 = 4. The result is clamped to [-4, 25], so the upward push can be strong
            // while the downward pull stays gentle.
            float heightError = _cachedTargetWorldY - currentWorldY;
            float verticalVelocity = Vector3.Dot(_rigidBody.linearVelocity, Vector3.up);
            return Mathf.Clamp(
                heightError * _springStrength - verticalVelocity * _springDamping,
                -_maxDownwardAcceleration,
                _maxVerticalAcceleration);
        }

        private void ApplyFloatingVelocityFriction(float currentWorldY)
        {
            // Falls back to Unity's fixed step when no runner is assigned yet.
            float deltaTime = Runner != null ? Runner.DeltaTime : Time.fixedDeltaTime;
            Vector3 velocity = _rigidBody.linearVelocity;
            Vector3 horizontalVelocity = Vector3.ProjectOnPlane(velocity, Vector3.up);
            float verticalVelocity = Vector3.Dot(velocity, Vector3.up);

            float horizontalFrictionAmount = GetHorizontalFrictionAmount(horizontalVelocity.magnitude, deltaTime);
            // MoveTowards shrinks the speed by at most the friction amount, keeps its direction
            // and never reverses it.
            horizontalVelocity = Vector3.MoveTowards(horizontalVelocity,
                Vector3.zero,
                horizontalFrictionAmount);

            if (ShouldApplyVerticalFriction(currentWorldY, verticalVelocity))
            {
                float verticalFrictionAmount = GetVerticalFrictionAmount(currentWorldY, verticalVelocity, deltaTime);
                verticalVelocity = Mathf.MoveTowards(verticalVelocity, 0f, verticalFrictionAmount);
            }

            // The velocity is overwritten directly, so friction takes effect this tick regardless
            // of forces added afterwards.
            _rigidBody.linearVelocity = horizontalVelocity + Vector3.up * verticalVelocity;
        }

        private bool ShouldApplyVerticalFriction(float currentWorldY, float verticalVelocity)
        {
            if (!_hasCachedGroundHit)
            {
                return false;
            }

            float heightError = _cachedTargetWorldY - currentWorldY;
            // Opposite signs mean the item is moving away from its target, such as above target
            // and rising. Motion toward the target is left to the spring damping.
            return heightError * verticalVelocity < 0f;
        }

        private float GetHorizontalFrictionAmount(float horizontalSpeed, float deltaTime)
        {
            float speedFactor = GetFrictionSpeedFactor(horizontalSpeed, _horizontalFullFrictionSpeed);
            // Example: speed 2 with full-friction speed 4 gives a factor of 0.25, so
            // 2.5*0.25*(1/60) ≈ 0.0104 m/s is removed per tick at 60 Hz.
            return Mathf.Max(0f, _horizontalVelocityFriction) * speedFactor * deltaTime;
        }

        private float GetVerticalFrictionAmount(float currentWorldY, float verticalVelocity, float deltaTime)
        {
            float speedFactor = GetFrictionSpeedFactor(Mathf.Abs(verticalVelocity), _verticalFullFrictionSpeed);
            float frictionAmount = Mathf.Max(0f, _verticalVelocityFriction) * speedFactor * deltaTime;

            // Extra braking when rising above the target. Example: 0.5 above with a multiplier of
            // 2 doubles the friction.
            if (verticalVelocity > 0f && currentWorldY > _cachedTargetWorldY)
            {
                float overshoot = currentWorldY - _cachedTargetWorldY;
                frictionAmount *= 1f + overshoot * Mathf.Max(0f, _upwardOvershootFrictionMultiplier);
            }

            return frictionAmount;
        }

        private float GetFrictionSpeedFactor(float speed, float fullFrictionSpeed)
        {
            // InverseLerp clamps to 0..1, and squaring keeps friction small at low speeds. The
            // 0.01 floor avoids a zero-width range.
            float factor = Mathf.InverseLerp(0f, Mathf.Max(0.01f, fullFrictionSpeed), speed);
            return factor * factor;
        }

        private Rigidbody GetMainRigidbody()
        {
            // Priority order is the explicit rigidbody when the item rigidbody is not requested,
            // then the item's networked rigidbody, then any rigidbody on this object or its
            // children.
            if (!_useItemRigidbody && _mainRigibody != null)
            {
                return _mainRigibody;
            }

            if (_item.NetworkedRigidbody != null)
            {
                return _item.NetworkedRigidbody.GetComponent<Rigidbody>();
            }

            return GetComponentInChildren<Rigidbody>();
        }

        private void SetGravityState(bool useGravity)
        {
            _rigidBody.useGravity = useGravity;

            if (_additionalRigidbodies == null)
            {
                return;
            }

            foreach (Rigidbody rigidbody in _additionalRigidbodies)
            {
                // Null entries and the main rigidbody are skipped, so the main one is not set
                // twice.
                if (rigidbody == null || rigidbody == _rigidBody)
                {
                    continue;
                }

                rigidbody.useGravity = useGravity;
            }
        }

        private void ApplyForceToFloatingRigidbodies(Vector3 force, ForceMode forceMode)
        {
            _rigidBody.AddForce(force, forceMode);

            if (_additionalRigidbodies == null)
            {
                return;
            }

            foreach (Rigidbody rigidbody in _additionalRigidbodies)
            {
                // Kinematic extras still have gravity toggled but receive no forces, since
                // AddForce has no effect on them.
                if (rigidbody == null || rigidbody == _rigidBody || rigidbody.isKinematic)
                {
                    continue;
                }

                rigidbody.AddForce(force, forceMode);
            }
        }

        private float GetRandomTargetHeight()
        {
            // Swapping handles inspector values entered in reverse order.
            float minTargetHeight = Mathf.Min(_minTargetHeightOffGround, _maxTargetHeightOffGround);
            float maxTargetHeight = Mathf.Max(_minTargetHeightOffGround, _maxTargetHeightOffGround);
            return Random.Range(minTargetHeight, maxTargetHeight);
        }

        private void OnDrawGizmosSelected()
        {
            // Drawn only in play mode on a spawned, floating item, because the cache is empty
            // otherwise.
            if (!_drawGizmos || !Application.isPlaying || !_hasSpawned || !IsFloating)
            {
                return;
            }

            float castDistance = Mathf.Max(0f, CurrentTargetHeightOffGround) + Mathf.Max(0f, _groundCheckExtraDistance);

            if (_hasLastGroundCheckPosition)
            {
                // The last sample ray is drawn green on a hit and red on a miss. The translucent
                // yellow sphere shows how far the item must move before the next resample.
                Gizmos.color = _hasLastGroundCheckHit ? Color.green : Color.red;
                Gizmos.DrawWireSphere(_lastGroundCheckPosition, 0.035f);
                Gizmos.DrawLine(_lastGroundCheckPosition, _lastGroundCheckPosition + Vector3.down * castDistance);

                float clampedRecheckDistance = Mathf.Max(0.01f, _groundRecheckDistance);
                Gizmos.color = new Color(1f, 1f, 0f, 0.35f);
                Gizmos.DrawWireSphere(_lastGroundCheckPosition, clampedRecheckDistance);
            }

            if (!_hasCachedGroundHit || !_hasLastGroundCheckPosition)
            {
                return;
            }

            // Blue marks the ground hit and cyan marks the target height above the last sample
            // point.
            Vector3 groundHitPoint = _lastGroundCheckPosition + Vector3.down * _cachedGroundDistance;
            Vector3 targetPoint = new(_lastGroundCheckPosition.x, _cachedTargetWorldY, _lastGroundCheckPosition.z);
            Gizmos.color = Color.blue;
            Gizmos.DrawSphere(groundHitPoint, 0.03f);

            Gizmos.color = Color.cyan;
            Gizmos.DrawSphere(targetPoint, 0.04f);
            Gizmos.DrawLine(groundHitPoint, targetPoint);
        }

        private void ResetGroundCache()
        {
            _hasLastGroundCheckPosition = false;
            _hasLastGroundCheckHit = false;
            _hasCachedGroundHit = false;
            _cachedTargetWorldY = 0f;
        }
    }
}
