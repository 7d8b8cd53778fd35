/*
 * Drops or throws the held item, with a normalized throw force that rises from 0 to 1 for as long
 * as the ability stays active. On the input-authority client, Update turns hold time into
 * _throwForce, WriteInput sends it in network input while the ability is active, and ReadInput
 * copies the received value back. Every peer therefore evaluates the same force and angle curves
 * when the ability stops. The drop point is pulled back from nearby walls. The input authority
 * records the drop tick so SimulateAbilityStatus repeats the drop when that tick is simulated
 * again.
 */
using Fusion;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.CharacterController.Abilities;
using Bralezo.Scripts.Utils.Configuration;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Inventory
{
    public class PlayerItemDropAbility : InputActionActorAbility<ActorController>, IActorNetworkInputWriter, IActorNetworkInputReader
    {
        /// <summary>
        /// Compared against the normalized throw force, so it is a fraction of _maxHoldTime. With
        /// the defaults 0.1 and 2 s, the throw bar appears after 0.2 s of holding.
        /// </summary>
        [SerializeField]
        private float _minHoldTimeForThrowBar = 0.1f;
        [SerializeField]
        private float _maxHoldTime = 2f;
        [SerializeField]
        private Transform _dropOrigin;
        [SerializeField]
        private AnimationCurve _throwForceCurve;
        [SerializeField]
        [Tooltip("Offset vs character look direction.")]
        private AnimationCurve _throwAngleCurve;
        [SerializeField]
        [Tooltip("Distance from where the check starts to the wall (will start the check a certain distance behind the drop point, to make it so it still checks if the drop point is inside the wall)")]
        private float _wallCheckBufferDistance = 0.1f;
        [SerializeField]
        private bool _autoThrowAtMaxTime;
        [SerializeField]
        private float _requiredDistanceFromWall;
        [SerializeField]
        private LayerMaskVariable _wallMask;

        private ActorInventory Inventory => Actor.Inventory;

        /// <summary>
        /// -1 means no drop has been recorded. The value is set only on the input authority after a
        /// successful drop.
        /// </summary>
        private int _predictedDropTick = -1;
        private Item _predictedDropItem;
        private Vector3 _predictedDropPosition;
        private Vector3 _predictedThrowImpulse;

        private float _throwForce;
        private float _holdTime;

        public override bool CanStartAbility()
        {
            return base.CanStartAbility() && Inventory.IsHoldingItem;
        }

        protected override void OnAbilityStarted()
        {
            if (!Inventory.IsHoldingItem)
            {
                return;
            }

            // Only the owner counts hold time; other peers receive the force through ReadInput.
            if (HasInputAuthority)
            {
                _holdTime = 0f;
            }
        }

        protected override void SimulateAbilityStatus()
        {
            // Replays only at the exact recorded tick. DropAndThrow refuses if the item is no
            // longer held by this inventory.
            if (!HasInputAuthority || Runner.Tick != _predictedDropTick || _predictedDropItem == null)
            {
                return;
            }

            DropAndThrow(_predictedDropItem, _predictedDropPosition, _predictedThrowImpulse);
        }

        public void WriteInput(ref ActorNetworkInput input)
        {
            // Sending 0 while inactive keeps a previous throw's force from lingering in the input.
            if (IsAbilityActive)
            {
                input.ThrowForce = _throwForce;
            }
            else
            {
                input.ThrowForce = 0f;
            }
        }

        public void ReadInput(ActorNetworkInput current, ActorNetworkInput previous)
        {
            _throwForce = current.ThrowForce;
        }

        protected override void UpdateAbilityStatus()
        {
            // Stops when the item is lost, or, with auto throw enabled, once the hold reaches
            // _maxHoldTime and the force reaches 1.
            if (!Inventory.IsHoldingItem || (_autoThrowAtMaxTime && _throwForce >= 1f))
            {
                StopAbility();
            }
        }

        protected override void OnAbilityStopped()
        {
            Item itemToDrop = Inventory.HeldItem;
            if (itemToDrop != null)
            {
                float throwForceMultiplier = _throwForceCurve.Evaluate(_throwForce);
                float throwAngle = _throwAngleCurve.Evaluate(_throwForce);
                // Tilts the actor's forward vector around its right axis by the look rotation's x
                // angle minus the curve's angle offset, so higher force can change the throw
                // angle.
                Vector3 throwDirection = Quaternion.AngleAxis(Actor.KCC.GetLookRotation(true, false).x - throwAngle, Actor.transform.right) * Actor.transform.forward;

                Vector3 dropPosition = _dropOrigin.position;
                // The direction is unit length, so the impulse magnitude equals the force curve's
                // value.
                Vector3 throwImpulse = throwDirection.normalized * throwForceMultiplier;

                dropPosition = RecalculateDropPositionForWall(dropPosition, throwDirection.normalized);

                // The sound and the prediction record happen only when the drop actually took
                // effect.
                if (DropAndThrow(itemToDrop, dropPosition, throwImpulse))
                {
                    if (HasInputAuthority)
                    {
                        _predictedDropTick = (int)Runner.Tick;
                        _predictedDropItem = itemToDrop;
                        _predictedDropPosition = dropPosition;
                        _predictedThrowImpulse = throwImpulse;
                    }

                    itemToDrop.PlayThrowSound();
                }
            }

            // Reset so the next activation starts its charge from zero.
            _holdTime = 0f;
            _throwForce = 0f;
        }

        private Vector3 RecalculateDropPositionForWall(Vector3 dropPosition, Vector3 dropDirection)
        {
            // The ray starts one buffer length behind the drop point, so it still catches a drop
            // point sitting inside a wall. Example: required 0.3 and buffer 0.1 give a 0.4 ray; a
            // hit at 0.25 means the wall is 0.15 ahead, so the point moves back 0.15. A hit at
            // 0.05 moves it back 0.35.
            if (Physics.Raycast(dropPosition - dropDirection * _wallCheckBufferDistance, dropDirection, out RaycastHit wallHit, _requiredDistanceFromWall + _wallCheckBufferDistance, _wallMask.Value))
            {
                float missingDistance = _requiredDistanceFromWall - (wallHit.distance - _wallCheckBufferDistance);
                if (missingDistance > 0f)
                {
                    dropPosition -= dropDirection * missingDistance;
                }
            }

            return dropPosition;
        }

        private bool DropAndThrow(Item item, Vector3 dropPosition, Vector3 throwImpulse)
        {
            // Requiring the item to still be held by this inventory makes a replayed or repeated
            // drop a no-op.
            if (Inventory.HeldItem != item || item.CurrentItemHolder != Inventory)
            {
                return false;
            }

            Inventory.RequestDropItem(false, true, true);
            // If the inventory still holds the item after the request, nothing is teleported or
            // pushed.
            if (Inventory.IsHoldingItem || item.IsHeld)
            {
                return false;
            }

            Rigidbody rigidbody = item.RigidBody;
            // The item is teleported first so that the impulse starts from the wall-adjusted
            // point.
            item.NetworkedRigidbody.Teleport(dropPosition);
            rigidbody.AddForce(throwImpulse, ForceMode.Impulse);
            return true;
        }

        private void Update()
        {
            if (IsAbilityActive && HasInputAuthority)
            {
                _holdTime += Time.deltaTime;
                // Uses frame time, not ticks. Example: 0.5 s held over a 2 s max gives a force of
                // 0.25.
                _throwForce = Mathf.Clamp01(_holdTime / _maxHoldTime);
            }
        }

        public override void UpdateActionContextInfo()
        {
            base.UpdateActionContextInfo();

            // The cooldown fields drive the throw charge bar, which shows the current force once
            // it passes the threshold.
            ContextInfo.IsOnCooldown = _throwForce > _minHoldTimeForThrowBar;
            ContextInfo.NormalizedCooldown = _throwForce;

            if (ContextInfo.IsOnCooldown)
            {
                ContextInfo.Label = "Throw";
            }
        }

        private void OnDrawGizmosSelected()
        {
            if (_dropOrigin == null)
            {
                return;
            }

            // The gizmo uses only the angle curve's offset from the actor's forward, without look
            // pitch. Green means no wall adjustment and red means the point was pulled back.
            Vector3 throwDirection = Quaternion.AngleAxis(-_throwAngleCurve.Evaluate(_throwForce), Actor.transform.right) * Actor.transform.forward;
            Vector3 dropPosition = RecalculateDropPositionForWall(_dropOrigin.position, throwDirection.normalized);
            if (_dropOrigin.position == dropPosition)
            {
                Gizmos.color = Color.green;
            }
            else
            {
                Gizmos.color = Color.red;
            }

            Gizmos.DrawWireSphere(dropPosition, 0.1f);
            Gizmos.DrawRay(dropPosition, throwDirection.normalized * 2f);
        }
    }
}
