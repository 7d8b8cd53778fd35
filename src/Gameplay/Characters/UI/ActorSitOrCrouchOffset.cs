/*
 * Each LateUpdate, moves this transform to a set local position while the NPC crouches or its
 * Customer sits. Otherwise it returns to the local position it had at awake.
 */
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.CharacterController.NPC;
using Bralezo.Scripts.Gameplay.Characters.Roles;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters.UI
{
    public class ActorSitOrCrouchOffset : ActorComponent<NpcActor>
    {
        [SerializeField] private Vector3 _crouchLocalPosition;
        
        private Vector3 _originalLocalPosition;
        private Customer _customer;
        
        protected override void OnAwake()
        {
            _originalLocalPosition = transform.localPosition;
            // Inactive children are searched too. LateUpdate relies on a Customer being found.
            _customer = Actor.GetComponentInChildren<Customer>(true);
            EnableIfActorSpawned();
        }

        private void LateUpdate()
        {
            transform.localPosition = Actor.IsCrouching  || _customer.IsSittingDown ? _crouchLocalPosition : _originalLocalPosition;
        }
    }
}
