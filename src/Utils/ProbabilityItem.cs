using System;

namespace Bralezo.Scripts.Utils
{
    /// <summary>
    /// Simple wrapper class to nicely display probabilities in the inspector.
    /// </summary>
    [Serializable]
    public class ProbabilityItem<T>
    {
        public T Value;
        /// <summary>
        /// Used as a relative weight, not a normalized chance, so weights need not sum to 1.
        /// </summary>
        public float Probability = 1f;
    }
}
