// Stand-in for UnityEngine.Rendering's Volume, VolumeProfile, VolumeComponent, the volume parameters and
// SerializedDictionary (plain: no post-processing is applied; a volume keeps its weight, a profile its
// components, a parameter its value). SerializedDictionary works: a Dictionary kept in two serialized lists.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public class Volume : MonoBehaviour
    {
        [field: SerializeField] public float weight { get; set; } = 1f;
    }

    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            // Here a component of a type derived from T also matches, and the first in the list
            // wins; the SRP core TryGet matches only a component whose type is exactly T.
            foreach (VolumeComponent candidate in components)
            {
                if (candidate is T found)
                {
                    component = found;
                    return true;
                }
            }

            component = null;
            return false;
        }
    }

    public class VolumeComponent : ScriptableObject
    {
    }

    public abstract class VolumeParameter
    {
        [SerializeField] protected bool m_OverrideState;

        public bool overrideState
        {
            get => m_OverrideState;
            set => m_OverrideState = value;
        }
    }

    [Serializable]
    public class VolumeParameter<T> : VolumeParameter
    {
        [SerializeField] protected T m_Value;

        public VolumeParameter() : this(default, false)
        {
        }

        protected VolumeParameter(T value, bool overrideState)
        {
            m_Value = value;
            m_OverrideState = overrideState;
        }

        public virtual T value
        {
            get => m_Value;
            set => m_Value = value;
        }
    }

    [Serializable]
    public class ClampedFloatParameter : VolumeParameter<float>
    {
        public float min;
        public float max;

        public ClampedFloatParameter(float value, float min, float max, bool overrideState = false) : base(value, overrideState)
        {
            this.min = min;
            this.max = max;
        }

        public override float value
        {
            get => m_Value;
            set => m_Value = Mathf.Clamp(value, min, max);
        }
    }

    [Serializable]
    public class SerializedDictionary<TKey, TValue> : Dictionary<TKey, TValue>, ISerializationCallbackReceiver
    {
        [SerializeField] private List<TKey> m_Keys = new List<TKey>();
        [SerializeField] private List<TValue> m_Values = new List<TValue>();

        public void OnBeforeSerialize()
        {
            m_Keys.Clear();
            m_Values.Clear();
            foreach (KeyValuePair<TKey, TValue> pair in this)
            {
                m_Keys.Add(pair.Key);
                m_Values.Add(pair.Value);
            }
        }

        public void OnAfterDeserialize()
        {
            Clear();
            for (int i = 0; i < Math.Min(m_Keys.Count, m_Values.Count); i++)
            {
                this[m_Keys[i]] = m_Values[i];
            }
        }
    }
}

namespace UnityEngine.Experimental.Rendering
{
    // Callers import this namespace; nothing of it is called.
    public enum GraphicsFormat
    {
        None
    }
}
