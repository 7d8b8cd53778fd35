/*
 * In Awake, makes every active skinned mesh renderer on this object and its children keep updating
 * while off screen.
 */
using UnityEngine;

namespace Bralezo.Scripts.Utils
{
    public class RendererUpdateWhenOffscreenSetter : MonoBehaviour
    {
        void Awake()
        {
            var skinnedRenderers = GetComponentsInChildren<SkinnedMeshRenderer>();

            foreach (var skinnedRenderer in skinnedRenderers)
            {
                skinnedRenderer.updateWhenOffscreen = true;
            }
        }
    }
}
