/*
 * Outcome passed to a command's finished callbacks.
 */
namespace Bralezo.Scripts.CharacterController.Locomotion {
    public readonly struct ActorMoveResult {
        public readonly ActorMoveCommand Command;
        public readonly ActorMoveFinishReason Reason;

        public bool Arrived =>
            Reason == ActorMoveFinishReason.Completed;

        /// <summary>
        /// True for every reason other than Completed, including PathFailed, InvalidTarget and
        /// Replaced, so exactly one of Arrived and Cancelled is true.
        /// </summary>
        public bool Cancelled =>
            Reason != ActorMoveFinishReason.Completed;

        public ActorMoveResult(
            ActorMoveCommand command,
            ActorMoveFinishReason reason) {
            Command = command;
            Reason = reason;
        }
    }
}
