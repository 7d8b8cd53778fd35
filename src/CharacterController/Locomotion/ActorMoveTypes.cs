/*
 * Enums shared by ActorLocomotion, its commands, preparers and evaluators.
 */
namespace Bralezo.Scripts.CharacterController.Locomotion {
    /// <summary>
    /// Byte-backed because ActorLocomotion stores the phase in a networked property.
    /// </summary>
    public enum ActorMovePhase : byte {
        Idle,
        Preparing,
        Moving,
        Rotating
    }

    public enum ActorMovePreparationResult {
        Running,
        Completed,
        Cancel
    }

    public enum ActorMoveEvaluation {
        Continue,
        PositionReached,
        Complete,
        Cancel
    }

    public enum ActorMoveFinishReason : byte {
        Completed,
        Cancelled,
        InvalidTarget,
        PathFailed,
        Replaced
    }
}
