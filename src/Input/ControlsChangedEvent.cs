/*
 * Holds the active control scheme and whether it changed. The two-argument Publish stores both
 * values before it broadcasts, so listeners read them from the event.
 */
using Bralezo.Scripts.Gameplay.GameEvents;

namespace Bralezo.Scripts.Input
{
    public class ControlsChangedEvent : GameEvent
    {
        public ControlScheme ControlScheme { get; private set; }
        public bool IsControlSchemeChanged { get; private set; }

        public void Publish(ControlScheme controlScheme, bool controlSchemeChanged)
        {
            ControlScheme = controlScheme;
            IsControlSchemeChanged = controlSchemeChanged;
            Publish();
        }
    }
}
