/*
 * Abstract base for suspicion states. It gives each state shortcuts to the owning brain's runner,
 * actor, current target and suspicion level, and sends level writes through the brain, so
 * Suspicion must be set before any shortcut is used.
 */
using Fusion.Addons.FSM;
using Bralezo.Scripts.CharacterController.LookAt;
using Bralezo.Scripts.CharacterController.NPC;
using Bralezo.Scripts.Utils.ValueReferences;

namespace Bralezo.Scripts.Gameplay.Characters.Brain.Suspicion.Brain
{
    public abstract class SuspicionState : State<SuspicionState>
    {
        public SuspicionBrain Suspicion { get; set; }
        protected Fusion.NetworkRunner Runner => Suspicion.Runner;
        
        protected NpcActor Actor => Suspicion.Actor;

        private ILookAtSource _lookAt;
        /// <summary>
        /// Fetched on first use under SuspicionLookAt and then cached for the life of the state.
        /// </summary>
        protected ILookAtSource LookAt => _lookAt ??= Actor.LookAtSource.GetLookAtSource(SuspicionBrain.SuspicionLookAt);

        protected ISuspiciousObject SuspiciousObject => Suspicion.SuspiciousObject;

        protected ValueReference<float> CurrentSuspicionLevel => Suspicion.CurrentSuspicionLevel;

        protected void SetSuspicionLevel(float suspicionLevel) => Suspicion.SetSuspicionLevel(suspicionLevel);
    }
}
