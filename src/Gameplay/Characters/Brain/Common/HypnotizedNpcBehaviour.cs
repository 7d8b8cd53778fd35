/*
 * Holds the NPC still and shows a hypnotized expression while its Hypnotized flag is set. It does
 * not enter while the Hunting flag is set, and it stays until Hypnotized is cleared; the
 * expression is added and removed in the render callbacks.
 */
using UnityEngine;
using Bralezo.Scripts.Gameplay.Characters.Expressions;

namespace Bralezo.Scripts.Gameplay.Characters.Brain.Common {
    public class HypnotizedNpcBehaviour : NpcBehaviourState {
        [SerializeField]
        private CharacterExpression _hypnotizedExpression = null;

        protected override bool CanEnterState() {
            return Actor.HasFlag(NpcBehaviourFlags.Hypnotized) && !Actor.HasAnyFlag(NpcBehaviourFlags.Hunting);
        }

        protected override bool CanExitState(NpcBehaviourState nextState) {
            return !Actor.HasFlag(NpcBehaviourFlags.Hypnotized);
        }

        protected override void OnEnterState() {
            Actor.StopMovement();
        }

        protected override void OnEnterStateRender() {
            Actor.Expression.ActivateExpression(_hypnotizedExpression);
        }

        protected override void OnExitStateRender() {
            Actor.Expression.ClearExpression(_hypnotizedExpression);
        }
    }
}
