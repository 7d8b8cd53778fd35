/*
 * Rotates its object each frame by the Euler angles _rotationAxis times _rotationSpeed times frame
 * time, so the defaults give 180 degrees per second about up.
 */
using UnityEngine;

namespace Bralezo.Scripts.Trailer
{
	public class AutoRotate : MonoBehaviour
	{
        [SerializeField]
        private Vector3 _rotationAxis = Vector3.up;

        [SerializeField]
        private float _rotationSpeed = 180f;

        private void Update()
        {
            transform.Rotate(_rotationAxis * (_rotationSpeed * Time.deltaTime));
        }
    }
}
