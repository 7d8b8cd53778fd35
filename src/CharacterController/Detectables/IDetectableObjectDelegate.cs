namespace Bralezo.Scripts.CharacterController.Detectables {
    // interface to delegate the IDetectableObject calls to a paired object
    public interface IDetectableObjectDelegate
    {
        /// <summary>
        /// Lets a paired object decide whether the actor can detect it.
        /// </summary>
        bool CanBeDetected(ActorController actor);

        /// <summary>
        /// Fills the context info for the paired object.
        /// </summary>
        void UpdateDetectableObjectContextInfo(DetectableObjectContextInfo contextInfo);
    }
}
