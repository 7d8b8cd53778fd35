/*
 * Drives a haunting ghost creature, running only on the state authority. A trigger contact records
 * an alive player as the kill target. The next network tick kills that player if the post-kill
 * cooldown has expired, then restarts the cooldown and stops the haunt once at most one player
 * remains alive. Otherwise, on ticks allowed through, it chases the nearest alive player outside
 * the ritual room, its hallway and the shack, or wanders between random registered investigation
 * areas when no such player exists. StopHaunting disables the component, and IsHaunting reports
 * that enabled flag to the owning event handler.
 */
using System.Linq;
using Fusion;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.CharacterController.Creature;
using Bralezo.Scripts.CharacterController.Locomotion;
using Bralezo.Scripts.Gameplay.Characters;
using Bralezo.Scripts.Gameplay.RegisteredObjects;
using Bralezo.Scripts.Utils;
using Bralezo.Scripts.Utils.Extensions;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Rituals.GodEvents.Ghost
{
    public class GhostBrain : ActorNetworkComponent<CreatureActor>
    {
        [SerializeField]
        private RegisteredObjectGroup _investigationAreaGroup;
        /// <summary>
        /// Seconds the ghost stays idle after a kill before it can kill, chase or wander again.
        /// </summary>
        [SerializeField]
        private float _cooldownAfterKill = 15f;

        private readonly ActorMoveCommand _moveCommand = new();

        /// <summary>
        /// Starts as None, so the first kill is not blocked by the cooldown.
        /// </summary>
        private TickTimer _cooldown = TickTimer.None;

        private readonly System.Collections.Generic.List<LookTarget> _investigationAreas = new();

        private PlayerActor _targetToKill;
        private PlayerActor _targetToFollow;

        private LookTarget _moveDestination;

        public bool IsHaunting => enabled;

        private void OnEnable()
        {
            // Reloads the investigation points from the registered group each time the component
            // is enabled.
            GameManager.RegisteredObjects.GetAll(_investigationAreaGroup, _investigationAreas);
        }

        public void StopHaunting()
        {
            _targetToKill = null;
            _targetToFollow = null;

            Actor.StopMovement();

            // Disabling stops FixedUpdateNetwork and flips IsHaunting to false, which the event
            // handler reads as success.
            enabled = false;
        }

        public override void FixedUpdateNetwork()
        {
            if (!HasStateAuthority)
                return;

            if (_targetToKill.IsValidNetworkObject() && _cooldown.ExpiredOrNotRunning(Runner))
            {
                // Target has been found, kill them!
                _targetToKill.LifeStatus.RequestLifeStateChange(
                    requester: Object,
                    stateToChangeTo: Health.LifeState.Dead
                );
                
                Actor.StopMovement();
                
                _targetToFollow = null;

                _cooldown = TickTimer.CreateFromSeconds(Runner, _cooldownAfterKill);

                // Counts players that are valid network objects and still Alive, as seen right
                // after the kill request.
                int alivePlayers = GameManager.Players.Players.Count(player => player.IsValidNetworkObject() && player.LifeStatus.LifeState == Health.LifeState.Alive);

                // With two or more players still alive the haunt continues; at one or zero it ends
                // here.
                if (alivePlayers <= 1)
                {
                    Debug.Log("One or zero players alive: stopping the haunt...");
                    StopHaunting();
                    return;
                }
            }

            // Cleared every tick, so a player touched during the cooldown is forgotten rather than
            // killed once the cooldown ends.
            _targetToKill = null;

            // Cooldown not yet expired
            if (!_cooldown.ExpiredOrNotRunning(Runner))
                return;

            // Target selection and movement run only on the ticks SkipCurrentTick lets through,
            // not on every tick.
            if (Object.SkipCurrentTick(4))
                return;

            PlayerActor target = SelectPlayerToHaunt();

            if (target == null)
            {
                _targetToFollow = null;

                // A destination whose movement has finished is dropped, so a new random area is
                // picked.
                if (_moveDestination != null && !Actor.IsMoving)
                    _moveDestination = null;

                if (_moveDestination == null)
                {
                    _moveDestination = _investigationAreas.GetRandomItem();
                    // Reuses the one cached move command, reset before each wander order.
                    Actor.Move(_moveCommand.Reset().To(_moveDestination.transform, false));
                }

                return;
            }

            // Re-issuing a move for the same target is skipped; a move is only sent when the
            // nearest target changes.
            if (target == _targetToFollow)
                return;

            _targetToFollow = target;
            _moveDestination = null;
            Actor.Move(new ActorMoveCommand().To(target.transform, true));
        }

        private PlayerActor SelectPlayerToHaunt()
        {
            float closestDistance = float.MaxValue;
            PlayerActor closestPlayer = null;

            foreach (PlayerActor player in GameManager.Players.Players)
            {
                // Dead players and players standing in the excluded locations are never chased.
                if (player.LifeStatus.LifeState != Health.LifeState.Alive || IsInInvalidRegion(player))
                    continue;

                float distance = Vector3.Distance(Actor.KCC.Transform.position, player.KCC.Transform.position);
                if (distance < closestDistance)
                {
                    closestDistance = distance;
                    closestPlayer = player;
                }
            }

            return closestPlayer;
        }

        private bool IsInInvalidRegion(PlayerActor player)
        {
            var location = player.Location.Value;

            // True when the player is in the ritual room, its hallway or the shack.
            return !(location != Gameplay.Locations.Location.RitualRoom &&
                     location != Gameplay.Locations.Location.RitualRoomHallway &&
                     location != Gameplay.Locations.Location.Shack);
        }

        private void OnTriggerEnter(Collider other)
        {
            // Only the first contact is kept until FixedUpdateNetwork consumes it; non-authority
            // peers ignore contacts.
            if (!HasStateAuthority || _targetToKill != null)
                return;

            PlayerActor player = other.GetComponentInParent<PlayerActor>();
            if (player != null && player.LifeStatus.LifeState == Health.LifeState.Alive)
            {
                _targetToKill = player;
            }
        }
    }
}
