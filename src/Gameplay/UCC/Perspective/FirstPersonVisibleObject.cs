/*
 * Marks a skinned mesh that stays visible in first person. SetFirstPersonSettings keeps it
 * updating while offscreen and stops it casting shadows.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace Bralezo.Scripts.Gameplay.UCC.Perspective
{
    [RequireComponent(typeof(SkinnedMeshRenderer))]
    public class FirstPersonVisibleObject : MonoBehaviour
    {
        public SkinnedMeshRenderer Renderer { get; private set; }

        private void Awake()
        {
            // Cached in Awake, which runs before FirstPersonModel reads it in Start.
            Renderer = GetComponent<SkinnedMeshRenderer>();
        }

        public void SetFirstPersonSettings()
        {
            Renderer.updateWhenOffscreen = true;
            Renderer.shadowCastingMode = ShadowCastingMode.Off;
        }
    }
}
