/*
 * Base for NPC dead states. Entering stops the actor's movement, and the render side shows a death
 * expression and turns off the actor's IK. Leaving clears that expression.
 */
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.Gameplay.Characters.Expressions;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters.Brain
{
    public abstract class NpcDeadStateBehaviour : NpcStateBehaviour
    {
        [SerializeField]
        private CharacterExpression _deadExpression;

        [SerializeField]
        private CharacterExpression _hypnotizedDeadExpression;

        protected override void OnEnterState()
        {
            NpcActor.StopMovement();
        }

        protected override void OnEnterStateRender()
        {
            NpcActor.Expression.ActivateExpression(GetExpression());
            
            var actorIk = NpcActor.GetComponentInChildren<ActorIk>();

            if (actorIk != null)
            {
                actorIk.enabled = false;
            }
        }

        protected override void OnExitStateRender()
        {
            // ClearExpression acts only while this expression is still the active one.
            NpcActor.Expression.ClearExpression(GetExpression());
        }

        /// <summary>
        /// Hypnotized actors get the hypnotized variant, and all others get the plain dead
        /// expression.
        /// </summary>
        private CharacterExpression GetExpression()
        {
            return NpcActor.HasFlag(NpcBehaviourFlags.Hypnotized) ? _hypnotizedDeadExpression : _deadExpression;
        }
    }
}
