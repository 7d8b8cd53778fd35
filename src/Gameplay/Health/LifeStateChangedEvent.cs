/*
 * A pooled game event that carries one actor's life-state change; ResetForPool clears it before
 * reuse.
 */
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.Gameplay.GameEvents;

namespace Bralezo.Scripts.Gameplay.Health
{
    public class LifeStateChangedEvent : GameEvent
    {
        public ActorController Actor { get; set; }
        public LifeState LifeState { get; set; }
        public LifeStateChangedData ChangeData { get; set; }
        /// <summary>
        /// True only when leaving Alive, so KnockedOut to Dead is false.
        /// </summary>
        public bool HasDied => ChangeData.PreviousLifeState == LifeState.Alive && ChangeData.LifeState != LifeState.Alive;
        public override void ResetForPool()
        {
            Actor = null;
            LifeState = LifeState.Alive;
            ChangeData = default;
        }
    }
}
