/*
 * A serializable int value reference whose Add stores the sum through Set, so subscribers hear
 * only real changes.
 */
using System;

namespace Bralezo.Scripts.Utils.ValueReferences
{
    [System.Serializable]
    public class IntValue : ValueReference<int>
    {
        public IntValue() { }
        
        public IntValue(int value) : base(value) { }
        
        public void Add(int value)
        {
            Set(Value + value);
        }
    }
}
