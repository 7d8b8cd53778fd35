/*
 * At Start, makes every active skinned mesh under this object keep updating even while it counts
 * as offscreen.
 */
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.UCC.Perspective
{
    public class PlayerUpdateRendererBoundsSetter : MonoBehaviour
    {
        private void Start()
        {
            foreach (var meshRenderer in GetComponentsInChildren<SkinnedMeshRenderer>())
            {
                meshRenderer.updateWhenOffscreen = true;
            }
        }
    }
}
