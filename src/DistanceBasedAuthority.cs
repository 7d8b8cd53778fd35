using Fusion;
using UnityEngine;

public class DistanceBasedAuthority : NetworkBehaviour
{
    private double _lastAuthRequest;
    private float _requestInterval = 0.2f;
    
    // Takes state authority when the owner has no player object (master client only)
    // or when the local player is closer to this object than the owner is
    public void FixedUpdate()
    {
        // Throttled to one request per _requestInterval seconds of real time, since FixedUpdate
        // may run several times before authority actually changes.
        if (!Object || Object.HasStateAuthority || _lastAuthRequest + _requestInterval > Time.realtimeSinceStartupAsDouble)
        {
            return;
        }

        var owner = Runner.GetPlayerObject(Object.StateAuthority);
        if (!owner || !owner.IsValid)
        {
            if (Runner.IsSharedModeMasterClient)
            {
                Object.RequestStateAuthority();
                _lastAuthRequest = Time.realtimeSinceStartupAsDouble;
            }

            return;
        }

        if (!Runner.TryGetPlayerObject(Runner.LocalPlayer, out var local))
            return;

        // Squared distances keep the same ordering as real distances, so no square root is needed.
        var distToOwner = (transform.position - owner.transform.position).sqrMagnitude;
        var distToLocal = (transform.position - local.transform.position).sqrMagnitude;

        if (distToLocal < distToOwner)
        {
            Object.RequestStateAuthority();
            _lastAuthRequest = Time.realtimeSinceStartupAsDouble;
        }
    }
}
