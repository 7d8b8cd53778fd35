/*
 * Sets up a first-person body at Start. Marked visible meshes get first-person render settings,
 * every other active renderer underneath is hidden, and the locked bones are switched on.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.UCC.Perspective
{
    public class FirstPersonModel : MonoBehaviour
    {
        private void Start()
        {
            var processedRenderers = new List<Renderer>();
            
            foreach (var firstPersonObject in GetComponentsInChildren<FirstPersonVisibleObject>())
            {
                firstPersonObject.SetFirstPersonSettings();
                processedRenderers.Add(firstPersonObject.Renderer);
            }

            // Runs after the visible meshes are collected; otherwise their renderers would be
            // hidden too.
            foreach (var meshRenderer in GetComponentsInChildren<Renderer>())
            {
                if (meshRenderer != null && !processedRenderers.Contains(meshRenderer))
                {
                    meshRenderer.enabled = false;
                }
            }

            foreach (var lockedBone in GetComponentsInChildren<FirstPersonLockedBone>())
            {
                lockedBone.enabled = true;
            }
        }
    }
}
