namespace Bralezo.Scripts.CharacterController.Locomotion
{
    /// <summary>
    /// The high level move state used by the base locomotion pipeline.
    /// </summary>
    public enum ActorMovePhase : byte
    {
        /// <summary> No move is currently active. </summary>
        Idle,
        /// <summary> One or more move preparers are running. </summary>
        Preparing,
        /// <summary> The actor is moving towards its target position. </summary>
        Moving,
        /// <summary> The actor is aligning itself to the final target rotation. </summary>
        Rotating
    }
}
