/*
 * Drives a KCC along a NavMeshAgent path on the state authority, using the agent only to plan and
 * steer. SetTarget stores a networked destination and an optional callback. Each
 * FixedUpdateNetwork syncs the agent to the transform, feeds the agent's flattened, normalized
 * desired velocity to the KCC as its input direction, and turns the look rotation toward it. The
 * callback runs once: with true on arrival, or with false when the target is cleared or replaced
 * by a call with a different callback.
 */
using System;
using Fusion;
using Fusion.Addons.KCC;
using UnityEngine;
using UnityEngine.AI;

namespace Bralezo.Scripts.CharacterController
{
    [Obsolete("Replaced by ActorLocomotion.", false)]
    [DefaultExecutionOrder(-5)]
    public class ActorNavMeshMovement : NetworkBehaviour
    {
        [SerializeField] private KCC _kcc;
        [SerializeField] private NavMeshAgent _agent;
        [SerializeField] private float _moveSpeed = 3.5f;
        [SerializeField] private float _stoppingDistance = 0.25f;
        [SerializeField] private float _rotationSpeed = 12f;

        [Networked] private Vector3 TargetPosition { get; set; }
        [Networked] private NetworkBool HasTarget { get; set; }

        private Action<bool> _onMovementFinished;
        
        public bool IsMoving => HasTarget;

        private void Awake()
        {
            // The agent neither moves nor rotates the transform; the KCC does, and
            // FixedUpdateNetwork copies the transform back into nextPosition each tick.
            _agent.updatePosition = false;
            _agent.updateRotation = false;
            _agent.updateUpAxis = false;
            _agent.speed = _moveSpeed;
            _agent.stoppingDistance = _stoppingDistance;
        }

        public override void Spawned()
        {
            // Spreads avoidance priority across 40 to 60 by object id; for a raw id of 100, 100 %
            // 21 is 16, which gives 56.
            _agent.avoidancePriority = 40 + (int)Object.Id.Raw % 21;
        }

        private void MoveTo(Transform target)
        {
            SetTarget(target.position);
        }

        
        public void SetTarget(Vector3 position, Action<bool> movementFinishedCallback = null)
        {
            if (!Object.HasStateAuthority)
                return;
            
            // Passing the same callback again, including null twice, changes the target without
            // firing the callback; a different callback first ends the old movement with false.
            if (movementFinishedCallback != _onMovementFinished)
            {
                FinishCurrentMovement(false);
            }

            TargetPosition = position;
            HasTarget = true;
            
            _agent.SetDestination(position);
            _onMovementFinished = movementFinishedCallback;
        }

        public void ClearTarget()
        {
            if (!Object.HasStateAuthority)
                return;

            HasTarget = false;
            _agent.ResetPath();
            
            FinishCurrentMovement(false);
        }

        public override void FixedUpdateNetwork()
        {
            if (!Object.HasStateAuthority)
                return;

            _agent.nextPosition = transform.position;

            // Gives zero input while there is no target or the path is still being computed, so
            // the KCC stands still.
            if (!HasTarget || _agent.pathPending)
            {
                _kcc.SetInputDirection(Vector3.zero);
                return;
            }

            // Rebuilds the path from the networked target whenever the agent has none.
            if (!_agent.hasPath)
            {
                _agent.SetDestination(TargetPosition);
            }

            Vector3 desiredVelocity = _agent.desiredVelocity;
            desiredVelocity.y = 0f;

            // Arrival compares the agent's remaining path length with its stopping distance, which
            // Awake set to _stoppingDistance (0.25 by default).
            if (_agent.remainingDistance <= _agent.stoppingDistance)
            {
                HasTarget = false;
                _agent.ResetPath();
                _kcc.SetInputDirection(Vector3.zero);
                FinishCurrentMovement(true);
                return;
            }

            // The check is on squared speed, so speeds under about 0.032 give no input and no
            // turning.
            Vector3 input = desiredVelocity.sqrMagnitude > 0.001f
                ? desiredVelocity.normalized
                : Vector3.zero;
            
            _kcc.SetInputDirection(input);

            if (input != Vector3.zero)
            {
                Quaternion targetRotation = Quaternion.LookRotation(input);
                // Each tick blends a fraction of _rotationSpeed times the tick delta; at 12 with a
                // 1/60 s tick, that is 0.2 of the remaining turn.
                Quaternion newRotation = Quaternion.Slerp(transform.rotation, targetRotation, _rotationSpeed * Runner.DeltaTime);
                // Only the pitch and yaw of the blended rotation are passed to the KCC.
                _kcc.SetLookRotation((Vector2)newRotation.eulerAngles);
            }
        }
        
        private void FinishCurrentMovement(bool arrived)
        {
            // The field is cleared before the call, so a callback that calls SetTarget or
            // ClearTarget is not invoked a second time.
            Action<bool> callback = _onMovementFinished;
            _onMovementFinished = null;
            
            callback?.Invoke(arrived);
        }
    }
}
