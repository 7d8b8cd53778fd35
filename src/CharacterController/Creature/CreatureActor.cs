/*
 * Wraps a locomotion component with move, teleport and reset helpers. Spawned stores the spawn
 * pose for ResetToLastSpawn, and Move and MoveTo pass commands to the locomotion. Teleports set
 * position and rotation and cancel movement only when asked, while every reset cancels first.
 */
using GTween.Couplings;
using Fusion;
using Bralezo.Scripts.CharacterController.Locomotion;
using Bralezo.Scripts.Input;
using UnityEngine;

namespace Bralezo.Scripts.CharacterController.Creature
{
    public class CreatureActor : ActorController
    {
        [SerializeField] 
        private ActorLocomotion _locomotion;

        private Vector3 _spawnPosition;
        private Quaternion _spawnRotation;
        
        public ActorLocomotion Locomotion => _locomotion;
        
        public bool IsMoving => Locomotion.IsMoving;
        
        public override void Spawned()
        {
            base.Spawned();
            // Recorded on each spawn; ResetToLastSpawn returns here.
            _spawnPosition = transform.position;
            _spawnRotation = transform.rotation;
        }
        
        public bool Move(ActorMoveCommand moveCommand)
        {
            return Locomotion.Execute(moveCommand);
        }
        
        public void MoveTo(Transform destination)
        {
            // The result of Move is discarded here.
            Move(new ActorMoveCommand().To(destination, false));
        }

        public void TeleportTo(Transform destination)
        {
            // Leaves any active movement running.
            TeleportTo(destination, stopActiveMovement: false);
        }
        
        public void TeleportTo(Transform destination, bool stopActiveMovement)
        {
            TeleportTo(destination.position, destination.rotation, stopActiveMovement);
        }

        public void TeleportTo(Vector3 position, Quaternion rotation, bool stopActiveMovement = false)
        {
            if (stopActiveMovement)
            {
                StopMovement();
            }
            
            SetPosition(position);
            SetRotation(rotation);
        }

        public void StopMovement()
        {
            Locomotion.Cancel();
        }

        public void ResetToLastSpawn()
        {
            ResetTo(_spawnPosition, _spawnRotation);
        }

        public void ResetTo(Transform destination)
        {
            ResetTo(destination.position, destination.rotation);
        }
        
        public void ResetTo(Vector3 position, Quaternion rotation)
        {
            // Cancels here, then teleports with stopActiveMovement false, so the locomotion is
            // cancelled once.
            Locomotion.Cancel();
            TeleportTo(position, rotation);
        }
    }
}
