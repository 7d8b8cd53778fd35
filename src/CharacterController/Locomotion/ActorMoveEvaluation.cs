namespace Bralezo.Scripts.CharacterController.Locomotion {
    /// <summary>
    /// The result of a move evaluation tick.
    /// </summary>
    public enum ActorMoveEvaluation : byte
    {
        /// <summary> The move is still in progress. </summary>
        Continue,
        /// <summary> The actor has reached its target position but may still need to rotate. </summary>
        PositionReached,
        /// <summary> The move has completed. </summary>
        Complete,
        /// <summary> The move has been cancelled. </summary>
        Cancel
    }
}
