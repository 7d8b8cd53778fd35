// Stand-in for UnityEngine's Shader, Material, MaterialPropertyBlock and Sprite (plain: nothing is drawn;
// a material or property block keeps the values set on it and reads them back).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();

        internal Shader()
        {
        }

        /// <summary>One id per property name, given in the order names are first seen, as the engine does.</summary>
        public static int PropertyToID(string name)
        {
            lock (s_ids)
            {
                if (!s_ids.TryGetValue(name, out int id))
                {
                    id = s_ids.Count + 1;
                    s_ids[name] = id;
                }

                return id;
            }
        }
    }

    public class Material : Object
    {
        /// <summary>
        /// Colors and vectors are kept apart here, so a color set with SetColor is not read back by
        /// GetVector, nor a vector set with SetVector by GetColor. In Unity both are one
        /// four-component value and either call reads or writes the other.
        /// </summary>
        private readonly Dictionary<int, Color> _colors = new Dictionary<int, Color>();
        private readonly Dictionary<int, float> _floats = new Dictionary<int, float>();
        private readonly Dictionary<int, Vector4> _vectors = new Dictionary<int, Vector4>();

        internal Material()
        {
        }

        public Material(Material source)
        {
            name = source.name;
            _colors = new Dictionary<int, Color>(source._colors);
            _floats = new Dictionary<int, float>(source._floats);
            _vectors = new Dictionary<int, Vector4>(source._vectors);
        }

        // No shader here: a material "has" the properties that were set on it.
        public bool HasProperty(int nameID) => _colors.ContainsKey(nameID) || _floats.ContainsKey(nameID) || _vectors.ContainsKey(nameID);

        public bool HasColor(int nameID) => _colors.ContainsKey(nameID);

        public Color GetColor(int nameID) => _colors.TryGetValue(nameID, out Color value) ? value : default;

        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);

        public void SetColor(int nameID, Color value) => _colors[nameID] = value;

        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);

        public void SetFloat(int nameID, float value) => _floats[nameID] = value;

        public void SetInt(int nameID, int value) => _floats[nameID] = value;

        public void SetVector(string name, Vector4 value) => _vectors[Shader.PropertyToID(name)] = value;

        internal float GetFloat(int nameID) => _floats.TryGetValue(nameID, out float value) ? value : 0f;

        internal Vector4 GetVector(int nameID) => _vectors.TryGetValue(nameID, out Vector4 value) ? value : default;
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly Dictionary<int, Color> Colors = new Dictionary<int, Color>();
        internal readonly Dictionary<int, float> Floats = new Dictionary<int, float>();

        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);

        public void SetColor(int nameID, Color value) => Colors[nameID] = value;

        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);

        public void SetFloat(int nameID, float value) => Floats[nameID] = value;

        public float GetFloat(int nameID) => Floats.TryGetValue(nameID, out float value) ? value : 0f;

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            Colors.Clear();
            Floats.Clear();
            foreach (KeyValuePair<int, Color> pair in other.Colors)
            {
                Colors[pair.Key] = pair.Value;
            }

            foreach (KeyValuePair<int, float> pair in other.Floats)
            {
                Floats[pair.Key] = pair.Value;
            }
        }
    }

    public class Sprite : Object
    {
        internal Sprite()
        {
        }
    }
}
