/*
 * Snapshot of an active move handed to preparers and evaluators, built anew each time
 * ActorLocomotion needs one.
 */
namespace Bralezo.Scripts.CharacterController.Locomotion {
    using UnityEngine;

    public readonly struct ActorMoveContext {
        public readonly ActorLocomotion Locomotion;
        public readonly ActorMoveCommand Command;

        public readonly ActorMovePhase Phase;

        public readonly Vector3 Position;

        public readonly bool HasTargetPosition;
        public readonly Vector3 TargetPosition;

        public readonly bool HasTargetRotation;
        public readonly Quaternion TargetRotation;

        /// <summary>
        /// Horizontal distance only: position (0, 0, 0) and target (3, 5, 4) give 5, height
        /// ignored; zero when there is no position target.
        /// </summary>
        public readonly float DistanceToTarget;

        public ActorMoveContext(
            ActorLocomotion locomotion,
            ActorMoveCommand command,
            ActorMovePhase phase,
            Vector3 position,
            bool hasTargetPosition,
            Vector3 targetPosition,
            bool hasTargetRotation,
            Quaternion targetRotation) {
            Locomotion = locomotion;
            Command = command;
            Phase = phase;

            Position = position;

            HasTargetPosition = hasTargetPosition;
            TargetPosition = targetPosition;

            HasTargetRotation = hasTargetRotation;
            TargetRotation = targetRotation;

            if (hasTargetPosition) {
                var planarDelta =
                    targetPosition - position;

                planarDelta.y = 0.0f;

                DistanceToTarget = planarDelta.magnitude;
            }
            else {
                DistanceToTarget = 0.0f;
            }
        }
    }
}
