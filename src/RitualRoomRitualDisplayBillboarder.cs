/*
 * Each frame, turns this object about the vertical axis so its forward points along the horizontal
 * line from the local player to it, easing in by lerp scaled by frame time and speed.
 */
using Bralezo.Scripts.Gameplay;
using UnityEngine;

namespace Bralezo.Scripts
{
    public class RitualRoomRitualDisplayBillboarder : MonoBehaviour
    {
        [SerializeField]
        private float _lookAtSpeed = 5;

        private Transform _localPlayerTransform;
        private Quaternion _targetRotation;

        private void Update()
        {
            if (_localPlayerTransform == null) {
                if (GameManager.LocalPlayer == null) { return; }
                _localPlayerTransform = GameManager.LocalPlayer.transform;
                // The frame that finds the player only caches its transform; turning starts on the
                // next frame.
                return;
            }

            Vector3 direction = transform.position - _localPlayerTransform.position;
            direction.y = 0;
            _targetRotation = Quaternion.LookRotation(direction);
            transform.rotation = Quaternion.Lerp(transform.rotation, _targetRotation, Time.deltaTime * _lookAtSpeed);
        }
    }
}
