// Stand-in for UnityEngine's Renderer, MeshRenderer, SkinnedMeshRenderer, ParticleSystemRenderer, MeshFilter
// and Mesh (plain: nothing is drawn; they keep what is set on them). As in Unity, reading material(s)
// gives this renderer its own copies of the shared materials, made once.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On,
        TwoSided,
        ShadowsOnly
    }
}

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private Material[] m_Materials = Array.Empty<Material>();
        [SerializeField] private ShadowCastingMode m_CastShadows = ShadowCastingMode.On;

        // The copies this renderer made for itself (material/materials), so each is made once.
        private readonly HashSet<Material> _ownMaterials = new HashSet<Material>();
        private MaterialPropertyBlock _propertyBlock;

        public bool enabled
        {
            get => m_Enabled;
            set => m_Enabled = value;
        }

        public ShadowCastingMode shadowCastingMode
        {
            get => m_CastShadows;
            set => m_CastShadows = value;
        }

        public Material[] sharedMaterials
        {
            get => (Material[])m_Materials.Clone();
            set => m_Materials = value == null ? Array.Empty<Material>() : (Material[])value.Clone();
        }

        /// <summary>
        /// This renderer's own copy of its first material. Art is blank here, so a renderer that lists no
        /// material gets a blank one rather than null.
        /// </summary>
        public Material material
        {
            get
            {
                if (m_Materials.Length == 0)
                {
                    m_Materials = new[] { new Material { name = name } };
                }

                return Own(0);
            }
        }

        public Material[] materials
        {
            get
            {
                var result = new Material[m_Materials.Length];
                for (int i = 0; i < result.Length; i++)
                {
                    result[i] = Own(i);
                }

                return result;
            }
            set => sharedMaterials = value;
        }

        private Material Own(int index)
        {
            Material shared = m_Materials[index];
            if (shared == null || _ownMaterials.Contains(shared))
            {
                return shared;
            }

            var copy = new Material(shared) { name = shared.name + " (Instance)" };
            _ownMaterials.Add(copy);
            m_Materials[index] = copy;
            return copy;
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            properties.CopyFrom(_propertyBlock ?? new MaterialPropertyBlock());
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            _propertyBlock ??= new MaterialPropertyBlock();
            _propertyBlock.CopyFrom(properties);
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class ParticleSystemRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        [SerializeField] private Transform[] m_Bones = Array.Empty<Transform>();
        [SerializeField] private Transform m_RootBone;
        [SerializeField] private bool m_UpdateWhenOffscreen;

        private readonly Dictionary<int, float> _blendShapeWeights = new Dictionary<int, float>();

        public Transform[] bones
        {
            get => (Transform[])m_Bones.Clone();
            set => m_Bones = value == null ? Array.Empty<Transform>() : (Transform[])value.Clone();
        }

        public Transform rootBone
        {
            get => m_RootBone;
            set => m_RootBone = value;
        }

        public bool updateWhenOffscreen
        {
            get => m_UpdateWhenOffscreen;
            set => m_UpdateWhenOffscreen = value;
        }

        public void SetBlendShapeWeight(int index, float value) => _blendShapeWeights[index] = value;

        internal float GetBlendShapeWeight(int index) => _blendShapeWeights.TryGetValue(index, out float value) ? value : 0f;

        /// <summary>
        /// Nothing happens here, since no bounds are kept; in Unity this makes the renderer's local
        /// bounds computed again rather than fixed.
        /// </summary>
        public void ResetLocalBounds()
        {
        }
    }

    public class MeshFilter : Component
    {
        [SerializeField] private Mesh m_Mesh;

        // No instancing of meshes here: mesh and sharedMesh are the same mesh.
        public Mesh mesh
        {
            get => m_Mesh;
            set => m_Mesh = value;
        }

        public Mesh sharedMesh
        {
            get => m_Mesh;
            set => m_Mesh = value;
        }
    }

    public class Mesh : Object
    {
        private Vector3[] _vertices = Array.Empty<Vector3>();
        private int[] _triangles = Array.Empty<int>();

        public Vector3[] vertices
        {
            get => (Vector3[])_vertices.Clone();
            set => _vertices = (Vector3[])value.Clone();
        }

        public int[] triangles
        {
            get => (int[])_triangles.Clone();
            // Any indices are stored, even ones past the last vertex; Unity refuses such triangles
            // with an error that some indices reference out-of-bounds vertices.
            set => _triangles = (int[])value.Clone();
        }

        public void Clear()
        {
            _vertices = Array.Empty<Vector3>();
            _triangles = Array.Empty<int>();
        }

        /// <summary>
        /// Nothing is computed here, since no bounds are kept; in Unity this sets the mesh bounds
        /// from its vertices.
        /// </summary>
        public void RecalculateBounds()
        {
        }
    }
}
