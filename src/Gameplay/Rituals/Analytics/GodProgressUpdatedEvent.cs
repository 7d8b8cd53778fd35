/*
 * Publishes a parameterless notice that god progress changed, reusing one shared event instance on
 * every call.
 */
using Bralezo.Scripts.Gameplay.GameEvents;

namespace Bralezo.Scripts.Gameplay.Rituals.Analytics
{
    public sealed class GodProgressUpdatedEvent : GameEvent
    {
        private static readonly GameEvent SingletonEvent = new GodProgressUpdatedEvent();

        public static void Publish() => SingletonEvent.Publish();
    }
}
