/*
 * Every frame copies the target's world Euler angles, scaling each axis by a factor, so (0,1,0)
 * follows yaw only.
 */
using UnityEngine;

namespace Bralezo.Scripts.Utils
{
    public class FollowRotation : MonoBehaviour
    {
        [SerializeField]
        Transform _targetToFollow;
        [SerializeField]
        Vector3 _rotationsToFollow;

        void Update()
        {
            transform.eulerAngles = Vector3.Scale(_targetToFollow.eulerAngles, _rotationsToFollow);
        }
    }
}
