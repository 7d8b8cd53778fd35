namespace Bralezo.Scripts.CharacterController.Locomotion
{
    /// <summary>
    /// Optional preparation step executed before an actor starts its move.
    /// </summary>
    public interface IActorMovePreparer
    {
        /// <summary>
        /// Lower values are processed first.
        /// </summary>
        int Order { get; }

        /// <summary>
        /// Checks whether this preparer should run for the current move.
        /// </summary>
        bool ShouldPrepare(ActorMoveContext context);

        /// <summary>
        /// Starts the preparation step.
        /// </summary>
        void BeginPreparation(ActorMoveContext context);

        /// <summary>
        /// Updates the preparation step.
        /// </summary>
        ActorMovePreparationResult UpdatePreparation(ActorMoveContext context);

        /// <summary>
        /// Cancels an already started preparation step.
        /// </summary>
        void CancelPreparation(ActorMoveContext context);
    }
}
