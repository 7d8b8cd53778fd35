using Fusion;
using Bralezo.Scripts.Gameplay.GameEvents;
using Bralezo.Scripts.Utils;

namespace Bralezo.Scripts.Gameplay.Rituals.GodEvents
{
    /// <summary>
    /// A class for initializing rituals and listing to incoming god events
    /// <remarks> Inherit from this class if you want to extend an existing one </remarks>
    /// </summary>
    public abstract class BaseGodEventHandler : NetworkBehaviour, IGodEventHandler
    {
        private void OnEnable()
        {
            GameEvent.AddListener<ConfigureGodEvent>(OnConfigureGodEvent);
        }

        private void OnDisable()
        {
            GameEvent.RemoveListener<ConfigureGodEvent>(OnConfigureGodEvent);
        }

        /// <summary>
        /// One event is sent to every handler. Each mode marks it valid when this handler accepts
        /// it, so the outcome depends on the last handler that answers.
        /// </summary>
        private void OnConfigureGodEvent(ConfigureGodEvent configureGodEvent)
        {
            switch (configureGodEvent.ConfigurationMode)
            {
                case ConfigureGodEvent.Mode.PossibilityCheck:
                    // A possibility check only asks and never attaches the handler.
                    if (CanInitializeGodEvent(configureGodEvent.God, configureGodEvent.EventConfiguration))
                    {
                        configureGodEvent.IsValid = true;
                    }
                    break;

                case ConfigureGodEvent.Mode.Configuration:
                    // The handler attaches only if it can initialise the event and initialisation
                    // succeeds.
                    if (CanInitializeGodEvent(configureGodEvent.God, configureGodEvent.EventConfiguration) &&
                        InitializeGodEvent(configureGodEvent.GodEvent))
                    {
                        configureGodEvent.GodEvent.AddHandler(this);
                        configureGodEvent.IsValid = true;
                    }

                    break;

                case ConfigureGodEvent.Mode.LoadExisting:
                    // Loading an existing event skips CanInitializeGodEvent, so the handler
                    // decides from the event's state alone.
                    if (LoadGodEvent(configureGodEvent.GodEvent))
                    {
                        configureGodEvent.GodEvent.AddHandler(this);
                        configureGodEvent.IsValid = true;
                    }

                    break;
            }
        }

        /// <summary>
        /// Determines if the handler can initialise the event
        /// </summary>
        protected virtual bool CanInitializeGodEvent(Gods god, GodEventConfiguration eventConfiguration) { return false; }

        /// <summary>
        /// Initialise the event and parameters
        /// </summary>
        protected virtual bool InitializeGodEvent(RuntimeGodEvent godEvent) { return false; }

        /// <summary>
        /// Load information from an existing godEvent in progress
        /// </summary>
        protected virtual bool LoadGodEvent(RuntimeGodEvent godEvent) { return false; }

        /// <summary>
        /// Called when a state is entered
        /// </summary>
        public virtual void OnEnterState(RuntimeGodEvent godEvent, RuntimeGodEventState state) { }

        /// <summary>
        /// Called every fixed update for the active state
        /// </summary>
        public virtual void OnFixedUpdate(RuntimeGodEvent godEvent, RuntimeGodEventState state) { }


        /// <summary>
        /// Called just before a state is exited
        /// </summary>
        public virtual void OnExitState(RuntimeGodEvent godEvent, RuntimeGodEventState state) { }

        /// <summary>
        /// Called on the client side, not server! (For VFX and UI)
        /// </summary>
        public virtual void OnEnterStateRender(RuntimeGodEvent godEvent, RuntimeGodEventState state) { }

        /// <summary>
        /// Called on the client side, not server! (For VFX and UI)
        /// </summary>
        public virtual void OnRender(RuntimeGodEvent godEvent, RuntimeGodEventState state) { }

        /// <summary>
        /// Called on the client side, not server! (For VFX and UI)
        /// </summary>
        public virtual void OnExitStateRender(RuntimeGodEvent godEvent, RuntimeGodEventState state) { }

        /// <summary>
        /// Called when everything has been removed and the GodEvent is being destroyed
        /// </summary>
        public virtual void OnRemove(RuntimeGodEvent godEvent) { }
    }
}
