/*
 * Late each frame, turns the object to face the way the camera faces. By default the direction is
 * flattened onto the horizontal plane so the object stays upright.
 */
using UnityEngine;

namespace Bralezo.Scripts.Utils
{
    public class RotateToCamera : MonoBehaviour
    {
        [Tooltip("Leave empty resolve Camera.main at start.")]
        public Camera TargetCamera;

        [SerializeField]
        private bool _stickToXZ = true;

        private void Start()
        {
            if(TargetCamera == null)
            {
                // Resolved only once, so a later change of main camera isn't picked up.
                TargetCamera = Camera.main;
            }
        }

        private void LateUpdate()
        {
            if(_stickToXZ)
            {
                transform.forward = Vector3.ProjectOnPlane(TargetCamera.transform.forward, Vector3.up);
            }
            else
            {
                transform.forward = TargetCamera.transform.forward;
            }
        }
    }
}
