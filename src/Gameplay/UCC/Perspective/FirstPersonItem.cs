/*
 * Turns off shadow casting once, at Awake, on every renderer under this object that is active
 * then; renderers on inactive children keep their shadows.
 */
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.UCC.Perspective
{
    public class FirstPersonItem : MonoBehaviour
    {
        private void Awake()
        {
            foreach (var meshRenderer in GetComponentsInChildren<Renderer>())
            {
                meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }
        }
    }
}
