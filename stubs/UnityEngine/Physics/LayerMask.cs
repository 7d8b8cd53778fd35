// Stand-in for UnityEngine.LayerMask (working: a bit mask of layers, and layer names. A project's layer
// table isn't in the tree, so Unity's built-in names keep their indices and any other name gets the next
// free index from 6 up the first time it is asked for; the mapping holds for the rest of the run).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        private static readonly Dictionary<string, int> s_layers = new Dictionary<string, int>
        {
            { "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 }
        };

        private static int s_nextLayer = 6;

        [SerializeField] private int m_Mask;

        public static implicit operator int(LayerMask mask) => mask.m_Mask;

        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string layerName in layerNames)
            {
                int layer = NameToLayer(layerName);
                if (layer != -1)
                {
                    mask |= 1 << layer;
                }
            }

            return mask;
        }

        /// <summary>
        /// The layer's index, or -1 for an empty name or when all 32 layers are taken.
        /// </summary>
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName))
            {
                return -1;
            }

            if (!s_layers.TryGetValue(layerName, out int layer))
            {
                if (s_nextLayer > 31)
                {
                    return -1;
                }

                layer = s_nextLayer++;
                s_layers[layerName] = layer;
            }

            return layer;
        }
    }
}
