/*
 * Callbacks GodEventManager gives each handler of a RuntimeGodEvent: tick-side state enter, update
 * and exit, their render-side counterparts, and a final removal. Every method has an empty default
 * body, so an implementer overrides only what it needs.
 */
namespace Bralezo.Scripts.Gameplay.Rituals.GodEvents
{
    public interface IGodEventHandler
    {
        #region Methods

        void OnRemove(RuntimeGodEvent godEvent)
        {
        }

        void OnEnterState(RuntimeGodEvent godEvent, RuntimeGodEventState state)
        {
        }

        void OnFixedUpdate(RuntimeGodEvent godEvent, RuntimeGodEventState state)
        {
        }

        void OnExitState(RuntimeGodEvent godEvent, RuntimeGodEventState state)
        {
        }

        void OnEnterStateRender(RuntimeGodEvent godEvent, RuntimeGodEventState state)
        {
        }

        void OnRender(RuntimeGodEvent godEvent, RuntimeGodEventState state)
        {
        }

        void OnExitStateRender(RuntimeGodEvent godEvent, RuntimeGodEventState state)
        {
        }

        #endregion
    }
}
