namespace Bralezo.Scripts.CharacterController.Locomotion
{
    /// <summary>
    /// The result of a preparation update tick.
    /// </summary>
    public enum ActorMovePreparationResult : byte
    {
        /// <summary> The preparation is still running. </summary>
        Running,
        /// <summary> The preparation has finished successfully. </summary>
        Completed,
        /// <summary> The move should be cancelled. </summary>
        Cancel
    }
}
