namespace Bralezo.Scripts.CharacterController.Locomotion {
    /// <summary>
    /// The reason a move finished.
    /// </summary>
    public enum ActorMoveFinishReason : byte
    {
        /// <summary> The move completed. </summary>
        Completed,
        /// <summary> The move was cancelled. </summary>
        Cancelled,
        /// <summary> A new command replaced the active move. </summary>
        Replaced,
        /// <summary> The command was invalid. </summary>
        InvalidCommand,
        /// <summary> No valid target was available. </summary>
        InvalidTarget,
        /// <summary> Path calculation failed or the path is invalid. </summary>
        PathFailed
    }
}
