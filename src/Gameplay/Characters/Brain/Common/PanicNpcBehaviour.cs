/*
 * Makes a panicked NPC run to its spawn position and escape there. The state is active exactly
 * while the Panicked flag is set and Hypnotized is not. After a quarter second in the state it
 * issues a running move whenever none is executing. When a move ends within 1 unit of spawn, the
 * NPC leaves its party, is despawned, and the police manager learns whether this was the party's
 * first escape. Rendering shows the panic expression and sets a look-at under a fixed id.
 */
using Bralezo.Scripts.CharacterController.Locomotion;
using Bralezo.Scripts.CharacterController.NPC;
using Bralezo.Scripts.Gameplay.Characters.Expressions;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters.Brain.Common
{
    public class PanicNpcBehaviour : NpcBehaviourState
    {
        /// <summary>
        /// The same id goes to SetLookAt and ClearLookAt, so exit removes only the look-at this
        /// state set.
        /// </summary>
        private const int PanicLookAt = 2147482647;

        [SerializeField] private CharacterExpression _panicExpression;

        private readonly ActorMoveCommand _moveCommand = new();

        protected override bool CanEnterState()
        {
            return Actor.HasFlag(NpcBehaviourFlags.Panicked) && !Actor.HasFlag(NpcBehaviourFlags.Hypnotized);
        }

        protected override bool CanExitState(NpcBehaviourState nextState)
        {
            return !Actor.HasFlag(NpcBehaviourFlags.Panicked) || Actor.HasFlag(NpcBehaviourFlags.Hypnotized);
        }

        protected override void OnEnterState()
        {
        }

        protected override void OnFixedUpdate()
        {
            if (!_moveCommand.IsExecuting && Machine.StateTime > 0.25f)
            {
                Actor.Move(_moveCommand.Reset()
                    .To(Customer.Actor.SpawnPosition)
                    .Running()
                    .OnFinished(OnMovementFinished));
            }
        }

        private void OnMovementFinished(ActorMoveResult moveCommand)
        {
            if (Vector3.Distance(Customer.Actor.SpawnPosition, Customer.Actor.transform.position) < 1f)
            {
                Actor.Party.SetMemberLeft(Actor, false);
                Runner.Despawn(Customer.Actor.Object);

                var firstEscape = false;
                if (!Actor.Party.HasEscaped)
                {
                    Actor.Party.HasEscaped = true;
                    firstEscape = true;
                }

                GameManager.PoliceManager.NotifyNpcEscaped(Actor, firstEscape);
            }
        }

        protected override void OnEnterStateRender()
        {
            Customer.Actor.LookAtSource.SetLookAt(null, PanicLookAt);
            Actor.Expression.ActivateExpression(_panicExpression);
        }

        protected override void OnExitStateRender()
        {
            Actor.Expression.ClearExpression(_panicExpression);
            Customer.Actor.LookAtSource.ClearLookAt(PanicLookAt);
        }
    }
}
