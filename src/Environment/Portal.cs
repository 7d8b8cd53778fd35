/*
 * Moves actors that enter this trigger to the linked portal's arrival point and reports each entry
 * over the network. Only the peer with state authority over the actor moves it. Any peer that
 * detects an actor sends the RPC, which invokes OnTeleport with the hit object's root
 * NetworkObject.
 */
using Fusion;
using Bralezo.Scripts.CharacterController;
using UnityEngine;
using UnityEngine.Events;

namespace Bralezo.Scripts.Environment
{
	public class Portal : NetworkBehaviour
	{
		// Settings
		[SerializeField, Tooltip("Where should players land?")]
		private Transform _arrivalPoint;
        public Transform ArrivalPoint => _arrivalPoint;

        [SerializeField] private Portal _destination;

        public UnityEvent<NetworkObject> OnTeleport = new UnityEvent<NetworkObject>();

        // Detection
        private void OnTriggerEnter(Collider other)
		{
            ActorController actor = other.GetComponentInParent<ActorController>();
            // Other peers skip the move, so it is made once, by the authority.
            if (actor != null && actor.HasStateAuthority)
            {
                Transform destination = _destination.ArrivalPoint;
                actor.SetPosition(destination.position);
            }

            if (actor)
            {
                // The NetworkObject is taken from the collider's root transform, not from the
                // actor component, so listeners get the top of the hierarchy.
                RPC_OnTeleportDetected(other.transform.root.GetComponent<NetworkObject>());    
            }
		}

        [Rpc]
		private void RPC_OnTeleportDetected(NetworkObject obj)
		{
            OnTeleport?.Invoke(obj);
        }
    }
}
