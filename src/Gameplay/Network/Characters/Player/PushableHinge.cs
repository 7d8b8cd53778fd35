/*
 * The state authority resets this object to its spawn position every network tick, undoing any
 * push. Rotation is left untouched.
 */
using Fusion;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Network.Characters.Player
{
    public class PushableHinge : NetworkBehaviour
    {
        private Vector3 _setPosition;
        
        public override void Spawned()
        {
            base.Spawned();
            // Captured once at spawn; every later tick returns the object to this point.
            _setPosition = transform.position;
        }

        public override void FixedUpdateNetwork()
        {
            base.FixedUpdateNetwork();
            if(!Object.HasStateAuthority) return;
            transform.position = _setPosition;
        }
    }
}
