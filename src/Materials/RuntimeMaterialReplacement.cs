using UnityEngine;

namespace Bralezo.Scripts.Materials
{
    // Used to mark an object that ALL its materials should be replaced with a runtime instanced copy 
    // at runtime. Use case is for materials that have their per-instance parameters changed in this game's
    // code, and don't want to pollute the asset file.
    
    [RequireComponent(typeof(Renderer))]
    [DefaultExecutionOrder(-10000000)] // soon as possible
    public class RuntimeMaterialReplacement : MonoBehaviour
    {
        /// <summary>
        /// Guards against redoing the swap on each re-enable; the first enable already put copies
        /// on the renderer.
        /// </summary>
        private bool _replaced;

        void OnEnable()
        {
            if (_replaced)
                return;

            _replaced = true;
            var renderers = GetComponents<Renderer>();
            foreach (var ren in renderers)
            {
                // createIfMissing makes a copy per asset shared across all marked renderers in the
                // scene, not one per renderer.
                RuntimeAssetRepository.ReplaceRendererMaterials(ren, true);
            }
        }
    }
}
