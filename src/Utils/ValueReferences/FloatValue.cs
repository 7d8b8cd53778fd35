/*
 * A serializable float value reference whose Add stores the sum through Set, so subscribers hear
 * only changes beyond Mathf.Approximately.
 */
using Sirenix.OdinInspector;
using UnityEngine;

namespace Bralezo.Scripts.Utils.ValueReferences
{
    [System.Serializable]
    public class FloatValue : ValueReference<float>
    {
        public FloatValue() { }

        public FloatValue(float value) : base(value)
        {
        }
        
        public void Add(float value)
        {
            Set(Value + value);
        }
    }
}
