/*
 * An event carrying the destroyed suspicious object; SuspiciousObjectMemory listens for it to
 * forget that object.
 */
using Bralezo.Scripts.Gameplay.GameEvents;

namespace Bralezo.Scripts.Gameplay.Characters.Brain.Suspicion
{
    public class SuspiciousObjectDestroyedEvent : GameEvent
    {
        public ISuspiciousObject SuspiciousObject { get; }

        public SuspiciousObjectDestroyedEvent(ISuspiciousObject suspiciousObject)
        {
            SuspiciousObject = suspiciousObject;
        }
    }
}
