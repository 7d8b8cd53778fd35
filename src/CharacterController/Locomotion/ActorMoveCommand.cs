/*
 * Describes one move for ActorLocomotion: a position target, a rotation target, or both, each
 * either fixed, sampled from a transform, or followed live, plus running, stopping distance, an
 * optional per-tick evaluator and finish callbacks. Setters are chained fluently and return the
 * same instance, and Reset clears the description so an instance can be reused. ActorLocomotion
 * drives the internal lifecycle: BeginExecution when it takes the command, EndExecution and then
 * InvokeFinished when it ends.
 */
namespace Bralezo.Scripts.CharacterController.Locomotion {
    using System;
    using UnityEngine;

    public sealed class ActorMoveCommand {
        private Action<ActorMoveResult> _onFinished;

        public bool HasTargetPosition { get; private set; }
        public Vector3 TargetPosition { get; private set; }
        /// <summary>
        /// When set, ActorLocomotion takes the position from this transform instead of
        /// TargetPosition.
        /// </summary>
        public Transform TargetPositionTransform { get; private set; }
        public bool FollowPosition { get; private set; }

        public bool HasTargetRotation { get; private set; }
        public Quaternion TargetRotation { get; private set; }
        public Transform TargetRotationTransform { get; private set; }
        public bool FollowRotation { get; private set; }

        public bool IsRunning { get; private set; }

        public float? StoppingDistance { get; private set; }

        /// <summary>
        /// When set, ActorLocomotion skips its own arrival and lost-path failure checks and relies
        /// on this callback's results.
        /// </summary>
        public Func<ActorMoveContext, ActorMoveEvaluation>
            Evaluator
        { get; private set; }

        public bool IsExecuting { get; private set; }

        /// <summary>
        /// Set when a command that was executing ends; cleared only by Reset.
        /// </summary>
        public bool HasFinished { get; private set; }

        public ActorMoveCommand Reset() {
            EnsureNotExecuting();

            HasTargetPosition = false;
            TargetPosition = default;
            TargetPositionTransform = null;
            FollowPosition = false;

            HasTargetRotation = false;
            TargetRotation = Quaternion.identity;
            TargetRotationTransform = null;
            FollowRotation = false;

            IsRunning = false;

            StoppingDistance = null;

            Evaluator = null;
            _onFinished = null;

            HasFinished = false;

            return this;
        }

        public ActorMoveCommand To(
            Vector3 position) {

            EnsureNotExecuting();

            HasTargetPosition = true;
            TargetPosition = position;
            TargetPositionTransform = null;
            FollowPosition = false;

            return this;
        }

        /// <summary>
        /// TargetPosition is left unchanged; with a transform set it is not used.
        /// </summary>
        public ActorMoveCommand To(
            Transform target,
            bool follow = false) {
            EnsureNotExecuting();

            HasTargetPosition = true;
            TargetPositionTransform = target;
            FollowPosition = follow;

            return this;
        }
        
        /// <summary>
        /// With useRotation the same transform becomes the rotation target, with the same follow
        /// setting as the position.
        /// </summary>
        public ActorMoveCommand To(
            Transform target,
            bool follow,
            bool useRotation) {
            To(target, follow);

            if (useRotation)
                Face(target, follow);

            return this;
        }

        public ActorMoveCommand Face(
            Quaternion rotation) {
            EnsureNotExecuting();

            HasTargetRotation = true;
            TargetRotation = rotation;
            TargetRotationTransform = null;
            FollowRotation = false;

            return this;
        }

        public ActorMoveCommand Face(
            Transform target,
            bool follow = false) {
            EnsureNotExecuting();

            HasTargetRotation = true;
            TargetRotationTransform = target;
            FollowRotation = follow;

            return this;
        }

        public ActorMoveCommand FaceDirection(
            Vector3 direction) {
            EnsureNotExecuting();

            direction.y = 0.0f;

            // A direction with no horizontal length clears any rotation target set earlier,
            // leaving a position-only command.
            if (direction.sqrMagnitude <= 0.0001f) {
                HasTargetRotation = false;
                return this;
            }

            return Face(
                Quaternion.LookRotation(
                    direction.normalized,
                    Vector3.up));
        }

        public ActorMoveCommand Running(
            bool running = true) {
            EnsureNotExecuting();

            IsRunning = running;

            return this;
        }

        public ActorMoveCommand StopWithin(
            float distance) {
            EnsureNotExecuting();

            // Negative distances are clamped, so StopWithin(-1) stores 0.
            StoppingDistance = Mathf.Max(
                0.0f,
                distance);

            return this;
        }

        public ActorMoveCommand Evaluate(
            Func<ActorMoveContext,
                ActorMoveEvaluation> evaluator) {
            EnsureNotExecuting();

            Evaluator = evaluator;

            return this;
        }

        public ActorMoveCommand OnFinished(
            Action<ActorMoveResult> callback) {
            EnsureNotExecuting();

            // Callbacks accumulate across calls and are dropped only by Reset.
            _onFinished += callback;

            return this;
        }

        /// <summary>
        /// Fails if already executing, which keeps one command from being driven twice at once.
        /// </summary>
        internal bool BeginExecution() {
            if (IsExecuting) {
                return false;
            }

            IsExecuting = true;

            return true;
        }

        internal void EndExecution() {
            if (IsExecuting) {
                HasFinished = true;
            }

            IsExecuting = false;
        }

        internal void InvokeFinished(
            ActorMoveResult result) {
            _onFinished?.Invoke(result);
        }

        private void EnsureNotExecuting() {
        }
    }
}
