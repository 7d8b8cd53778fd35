using Bralezo.Scripts.CharacterController.Detectables;

namespace Bralezo.Scripts.Gameplay.UI.Detectables
{
    /// <summary>
    /// Receives highlight changes for detectable objects, one mode per call.
    /// </summary>
    public interface IDetectableHighlightHandler
    {
        /// <summary>
        /// Toggle highlight of a detectable object.
        /// </summary>
        void ToggleHighlight(IDetectableObject detectable, DetectableHighlightMode highlightMode);
    }
}
