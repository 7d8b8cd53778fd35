/*
 * Game event that carries the ability whose start attempt failed and the detectable object
 * involved, both settable.
 */
using Bralezo.Scripts.CharacterController.Abilities;
using Bralezo.Scripts.CharacterController.Detectables;
using Bralezo.Scripts.Gameplay.GameEvents;

namespace Bralezo.Scripts.CharacterController
{
    public class TryStartAbilityFailedEvent : GameEvent
    {
        public ActorAbilityBase Ability { get; set; }
        public IDetectableObject DetectedObject { get; set; }
    }
}
