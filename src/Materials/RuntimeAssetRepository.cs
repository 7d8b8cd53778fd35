/*
 * Keeps one runtime copy per Material or ScriptableObject asset, so play-mode code can change
 * copies without altering the asset. Copies sit in a dictionary keyed by the original on a
 * singleton that runs very early. Register, or Get with createIfMissing, makes a copy, and plain
 * Get returns an existing copy or the original. The Replace methods walk renderers and swap their
 * shared materials for copies. Outside play mode the public entries either return at once or hand
 * back the original.
 */
using System.Collections.Generic;
using Bralezo.Scripts.Utils;
using UnityEngine;

namespace Bralezo.Scripts.Materials
{
    [DefaultExecutionOrder(-20000000)]
    public class RuntimeAssetRepository : SingletonMonoBehaviour<RuntimeAssetRepository>
    {
        /// <summary>
        /// Maps each original asset to its runtime copy; entries are only ever added, never
        /// removed.
        /// </summary>
        private readonly Dictionary<object, object> _instances  = new Dictionary<object, object>();

        private void RegisterForRuntimeVersion(object original)
        {
            GetActiveVersion(original, true);
        }

        /// <summary>
        /// Null input gives null. When createIfMissing is set, a missing entry is created and
        /// cached. Otherwise the original is returned uncached, so a later call can still create a
        /// copy.
        /// </summary>
        private object GetActiveVersion(object original, bool createIfMissing)
        {
            if (original == null)
                return null;
            
            if (!_instances.TryGetValue(original, out var instance))
            {
                if (createIfMissing)
                {
                    instance = CreateRuntimeVersion(original);
                    _instances[original] = instance;
                }
                else
                {
                    instance = original;
                }
            }

            return instance;
        }

        /// <summary>
        /// Only materials and ScriptableObjects are copied. Any other type logs an error and
        /// returns the original, which GetActiveVersion then caches as its version.
        /// </summary>
        private object CreateRuntimeVersion(object original)
        {
            switch (original)
            {
                case Material materialOriginal:
                    return Instantiate(materialOriginal);

                case ScriptableObject scriptableObjectOriginal:
                    return Instantiate(scriptableObjectOriginal);
            }

            Debug.LogError($"Unable to create runtime version for object {original}");
            return original;
        }



        /// <summary>
        /// Swaps the materials of every renderer in the scene for their
        /// already registered runtime copies.
        /// </summary>
        public static void ReplaceAllMaterials()
        {
            if (!Application.isPlaying)
                return;

            // The true argument includes inactive renderers.
            var renderers = FindObjectsOfType<Renderer>(true);
            foreach (var renderer in renderers)
            {
                ReplaceRendererMaterials(renderer);
            }
        }

        public static void ReplaceMaterials(Object target)
        {
            if (!Application.isPlaying)
                return;
            
            // Only GameObjects are handled; any other Object passed in is ignored.
            if (target is GameObject targetGameObject)
            {
                var renderers = targetGameObject.GetComponentsInChildren<Renderer>(true);
                foreach (var renderer in renderers)
                {
                    ReplaceRendererMaterials(renderer);
                }
            }
        }

        /// <summary>
        /// This has no play-mode check of its own. Outside play mode Get returns each original, so
        /// nothing changes. With createIfMissing false, only materials that are already registered
        /// are swapped.
        /// </summary>
        public static void ReplaceRendererMaterials(
            Renderer renderer, 
            bool createIfMissing = false)
        {
            // get a copy of the materials currently assigned to the renderer
            var materials = renderer.sharedMaterials;
            bool changed = false;

            // for each material, substitute it for the scene's copy of the same asset 
            for (int i = 0; i < materials.Length; ++i)
            {
                var original = materials[i];
                var instance = Get(original, createIfMissing);
                // Null slots and slots whose lookup returns the same material are left as they
                // are.
                if (instance != null && instance != original)
                {
                    materials[i] = instance;
                    changed = true;
                }
            }

            // if any of the materials were stale, re-assign the renderer's materials
            if (changed)
            {
                renderer.sharedMaterials = materials;
            }
        }

        public static void Register(Object original)
        {
            if (!Application.isPlaying)
                return;
            
            Instance.RegisterForRuntimeVersion(original);
        }

        public static ScriptableObject Get(ScriptableObject original, bool createIfMissing = false)
        {
            return (ScriptableObject) GetRuntimeVersion(original, createIfMissing);
        }

        public static Material Get(Material material, bool createIfMissing = false)
        {
            return (Material)GetRuntimeVersion(material, createIfMissing);
        }

        /// <summary>
        /// In play mode the lookup goes through the singleton Instance.
        /// </summary>
        private static object GetRuntimeVersion(object original, bool createIfMissing = false)
        {
            if (!Application.isPlaying)
                return original;
            
            return Instance.GetActiveVersion(original, createIfMissing);
        }
    }
}
