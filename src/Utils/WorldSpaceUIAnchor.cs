/*
 * Moves this object each LateUpdate to the anchor's position plus a fixed world-space offset, one
 * unit up by default.
 */
using Bralezo.Scripts.Gameplay;
using UnityEngine;

namespace Bralezo.Scripts.Utils
{
    public class WorldSpaceUIAnchor : MonoBehaviour
    {
        [SerializeField] private Transform _anchor;
        [SerializeField] private Vector3 _worldOffset = new(0f, 1f, 0f);

        void LateUpdate()
        {
            transform.position = _anchor.position + _worldOffset;
        }
    }
}
