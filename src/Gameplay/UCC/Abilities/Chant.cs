/*
 * A concurrent character ability that announces its own start and stop through two C# events. Each
 * event is raised only after the base ability has done its own start or stop handling.
 */
using Opsive.UltimateCharacterController.Character.Abilities;
using System;

namespace Bralezo.Scripts.Gameplay.UCC.Abilities
{
    [Obsolete]
    [Serializable]
    public class Chant : Ability
    {
        /// <summary>
        /// Lets this ability stay active alongside other running abilities.
        /// </summary>
        public override bool IsConcurrent => true;
        
        public event EventHandler<EventArgs> LocalChantStarted;
        public event EventHandler<EventArgs> LocalChantStopped;

        protected override void AbilityStarted()
        {
            base.AbilityStarted();
            
            OnLocalChantStarted();
        }

        protected override void AbilityStopped(bool force)
        {
            base.AbilityStopped(force);
            
            OnLocalChantStopped();
        }

        private void OnLocalChantStarted()
        {
            // With no subscribers the event is null and nothing is raised. The payload is always
            // EventArgs.Empty, so listeners can only tell where it came from by the sender.
            LocalChantStarted?.Invoke(this, EventArgs.Empty);
        }

        private void OnLocalChantStopped()
        {
            LocalChantStopped?.Invoke(this, EventArgs.Empty);
        }
    }
}
