/*
 * Hands state authority of a shared object to the closer player. At most once per interval of real
 * time, a peer without authority compares its own player object's distance to the object with the
 * current authority's distance, and requests authority if it is strictly closer. When the
 * authority has no valid player object, only the shared-mode master client requests authority.
 */
using Fusion;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Network.Pushing
{
    public class DistanceBasedAuthority : NetworkBehaviour
    {
        private double _lastAuthRequest;
        private const float _requestInterval = 1;
        
        public void FixedUpdate()
        {
            // The throttle uses real time. A request at 5.0 s blocks new requests until 6.0 s.
            if (!Object || Object.HasStateAuthority || _lastAuthRequest + _requestInterval > Time.realtimeSinceStartupAsDouble)
                return;
            
            var otherPlayer = Runner.GetPlayerObject(Object.StateAuthority);
            if (!otherPlayer || !otherPlayer.IsValid)
            {
                if (Runner.IsSharedModeMasterClient)
                {
                    Object.RequestStateAuthority();
                    _lastAuthRequest = Time.realtimeSinceStartupAsDouble;
                }

                return;
            }
            
            var localPlayer = Runner.GetPlayerObject(Runner.LocalPlayer);
            if (!localPlayer || !localPlayer.IsValid)
                return;

            var otherDistanceSqr = (transform.position - otherPlayer.transform.position).sqrMagnitude;
            var localDistanceSqr = (transform.position - localPlayer.transform.position).sqrMagnitude;

            // Distances are compared squared, which keeps the same order without taking square
            // roots.
            if (localDistanceSqr < otherDistanceSqr)
            {
                Object.RequestStateAuthority();
                _lastAuthRequest = Time.realtimeSinceStartupAsDouble;
            }
                
        }
    }
}
