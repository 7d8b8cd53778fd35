/*
 * Customer activity that walks to the jukebox and starts it playing. Its step is stored in the
 * parent state's RenderStatusId. That one value advances the fixed-update logic and switches the
 * playing animation on render. The state ends itself once the jukebox stops playing.
 */
using System;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.CharacterController.Interactables;
using Bralezo.Scripts.CharacterController.Locomotion;
using Bralezo.Scripts.CharacterController.NPC;
using Bralezo.Scripts.Gameplay.RestaurantDomain;
using Bralezo.Scripts.Gameplay.RegisteredObjects;
using Fusion;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters.Brain.Customer
{
    [Serializable]
    public class UseJukeboxState : NpcActivityState
    {
        [SerializeField] private RegisteredObjectGroup _singletonGroup;
        [SerializeField] private AnimationSet _activityAnimationSet;
        
        private readonly ActorMoveCommand _moveCommand = new();
        private TickTimer _activeTimer;
        
        /// <summary>
        /// The enum is backed by ushort to match RenderStatusId, and Unknown (0) is the starting
        /// step.
        /// </summary>
        private UseJukeboxStatus Status
        {
            get => (UseJukeboxStatus)ParentState.RenderStatusId;
            set => ParentState.RenderStatusId = (ushort)value;
        }
        
        private Jukebox Jukebox { get; set; }

        private enum UseJukeboxStatus: ushort
        {
            Unknown,
            MovingToDestination,
            ExecutingActivity,
        }

        protected override bool CanEnterState()
        {
            // Besides the base trait checks, a jukebox must be registered in the group, active and
            // not already playing.
            return base.CanEnterState() && HasAvailableJukebox();
        }

        protected override void OnEnterState()
        {
            base.OnEnterState();
            Status = UseJukeboxStatus.Unknown;
            // This call only refreshes the Jukebox reference, and its result is ignored.
            HasAvailableJukebox();
        }

        protected bool HasAvailableJukebox()
        {
            Jukebox = GameManager.RegisteredObjects.Get<Jukebox>(_singletonGroup);
            return Jukebox != null
                && Jukebox.isActiveAndEnabled
                && !Jukebox.IsPlaying;
        }

        protected override void OnFixedUpdate()
        {
            switch (Status)
            {
                case UseJukeboxStatus.Unknown:
                    // The walk is issued once on the first tick, and the status moves on so it
                    // isn't reissued.
                    Actor.Move(
                        _moveCommand.Reset().To(Jukebox.NpcInteractionDestination.WalkToPoint));
                    Status = UseJukeboxStatus.MovingToDestination;
                    break;
                
                case UseJukeboxStatus.MovingToDestination:
                    // IsExecuting turning false marks the end of the walk, and play is requested
                    // then.
                    if (!_moveCommand.IsExecuting)
                    {
                        Jukebox.RequestPlay();
                        Status = UseJukeboxStatus.ExecutingActivity;
                    }

                    break;
                
                case UseJukeboxStatus.ExecutingActivity:
                    if (!Jukebox.IsPlaying)
                    {
                        // Once the music ends, the state deactivates itself.
                        Machine.ForceDeactivateState(StateId);
                    }
                    break;
            }
        }
        
        public override void OnRenderStatusIdChanged()
        {
            // Any status other than ExecutingActivity removes the animation set.
            if (Status == UseJukeboxStatus.ExecutingActivity)
            {
                _activityAnimationSet.Activate(Customer.Actor.Animator);
            }
            else
            {
                _activityAnimationSet.Deactivate(Customer.Actor.Animator);
            }
        }

        protected override void OnExitStateRender()
        {
            // Cancel any ongoing animation
            _activityAnimationSet.Deactivate(Customer.Actor.Animator);
        }
    }
}
