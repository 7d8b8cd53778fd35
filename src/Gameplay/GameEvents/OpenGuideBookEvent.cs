/*
 * Payload-free event; listeners react only to its type being published.
 */
namespace Bralezo.Scripts.Gameplay.GameEvents
{
    public class OpenGuideBookEvent : GameEvent
    {
    }
}
