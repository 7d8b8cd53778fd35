/*
 * Places the object at a position, facing opposite the given force; the other arguments are
 * ignored.
 */
using UnityEngine;

namespace Bralezo.Scripts.Utils
{
    public class MoveThroughEvent : MonoBehaviour
    {
        public void SetPosition(float normalizedTime, Vector3 position, Vector3 force, GameObject __)
        {
            transform.SetPositionAndRotation(position, Quaternion.LookRotation(-force.normalized));
        }
    }
}
