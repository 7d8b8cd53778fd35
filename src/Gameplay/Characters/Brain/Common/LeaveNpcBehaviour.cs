/*
 * Makes a customer NPC walk back to its spawn position and despawn on arrival, optionally after a
 * delay and while holding a donut. Leave is the entry point: it sets the networked animation id,
 * sets the ForcedLeaving flag that keeps this state from exiting, and zeroes suspicion. Fixed
 * updates then start the walk once the delay has passed. Rendering follows the animation id on
 * every peer through its change callback.
 */
using Fusion;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.CharacterController.Locomotion;
using Bralezo.Scripts.Gameplay.Analytics;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters.Brain.Common
{
    public class LeaveNpcBehaviour : NpcBehaviourState
    {
        public enum LeaveAnimationId : byte
        {
            None = 0,
            Donut = 1,
        }

        /// <summary>
        /// Networked so every peer shows the same leave animation; each change calls
        /// OnAnimationIdChanged on render.
        /// </summary>
        [Networked, OnChangedRender(nameof(OnAnimationIdChanged))]
        private LeaveAnimationId AnimationId { get; set; }

        [SerializeField] private AnimationSet _donutAnimationSet;
        [SerializeField] private GameObject _donut;

        private readonly ActorMoveCommand _moveCommand = new();
        private TickTimer _delayBeforeLeaving = TickTimer.None;

        protected override bool CanExitState(NpcBehaviourState nextState)
        {
            return !Actor.HasFlag(NpcBehaviourFlags.ForcedLeaving);
        }

        protected override void OnEnterState()
        {
            _moveCommand.Reset();
        }

        protected override void OnFixedUpdate()
        {
            // While no move is executing and the delay has expired or was never set, a walk to the
            // spawn position is issued. A walk that ends without arriving is therefore issued
            // again on a later tick.
            if (!_moveCommand.IsExecuting && _delayBeforeLeaving.ExpiredOrNotRunning(Runner))
            {
                Actor.Locomotion.Execute(_moveCommand.Reset()
                    .To(Customer.Actor.SpawnPosition)
                    .OnFinished(OnMovementFinished));
            }
        }

        private void OnMovementFinished(ActorMoveResult moveResult)
        {
            // Only an actual arrival removes the NPC from its party and despawns it.
            if (moveResult.Arrived)
            {
                Actor.Party?.SetMemberLeft(Actor, false);
                Runner.Despawn(Actor.Object);
            }
        }

        protected override void OnEnterStateRender()
        {
            // Applies the current id when rendering of the state begins, since it may have been
            // set before the state became active.
            OnAnimationIdChanged();
        }

        private void OnAnimationIdChanged()
        {
            switch (AnimationId)
            {
                case LeaveAnimationId.None:
                    _donutAnimationSet.Deactivate(Customer.Actor.Animator);
                    _donut.SetActive(false);
                    break;

                case LeaveAnimationId.Donut:
                    _donutAnimationSet.Activate(Customer.Actor.Animator);
                    _donut.SetActive(true);
                    var rightHand = Actor.Animator.GetBoneTransform(HumanBodyBones.RightHand);
                    // Parenting with worldPositionStays false keeps the donut's local offset
                    // relative to the right-hand bone.
                    _donut.transform.SetParent(rightHand, false);
                    break;
            }
        }

        protected override void OnExitStateRender()
        {
            _donutAnimationSet.Deactivate(Customer.Actor.Animator);
            _donut.SetActive(false);
        }

        protected override void OnExitState()
        {
            _delayBeforeLeaving = TickTimer.None;
            _moveCommand.Reset();
        }

        /// <summary>
        /// A delay of zero or less creates no timer, so the walk starts on the next fixed update.
        /// </summary>
        public void Leave(float delayBeforeLaving, LeaveAnimationId animationId = LeaveAnimationId.None)
        {
            AnimationId = animationId;
            Actor.ReplaceFlags(NpcBehaviourFlags.ForcedLeaving);
            Actor.Suspicion.SetSuspicionLevel(0);
            if (delayBeforeLaving > 0)
            {
                _delayBeforeLeaving = TickTimer.CreateFromSeconds(Runner, delayBeforeLaving);
            }
            else
            {
                _delayBeforeLeaving = TickTimer.None;
            }
        }
    }
}
