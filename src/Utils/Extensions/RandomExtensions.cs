using System;

namespace Bralezo.Scripts.Utils.Extensions
{
    public static class RandomExtensions
    {
        /// <summary> Returns a random float between 0.0 [inclusive] and 1.0f [exclusive] </summary>
        public static float NextFloat(this Random rng) => (float)rng.NextDouble();
            
        /// <summary> Returns a random float between min [inclusive] and max [exclusive] </summary>
        public static float NextFloat(this Random rng, float min, float max) => min + (float)rng.NextDouble() * (max - min);
    }
}
