/*
 * Picks an item from a list at random, with chance proportional to its weight; negative weights
 * count as zero.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Bralezo.Scripts.Utils
{
    public static class RandomUtils
    {
        /// <summary>
        /// Returns a random item taking the value of getProbability as chance weight.
        /// </summary>
        public static T GetWeightedRandom<T>(this IReadOnlyList<T> items, Func<T, float> getProbability)
        {
            // A null or empty list yields default, and so does a list whose weights sum to zero or
            // less.
            if (items == null || items.Count == 0)
                return default;

            float totalWeight = 0f;
            foreach (var item in items)
            {
                totalWeight += Mathf.Max(0f, getProbability(item));
            }

            if (totalWeight <= 0f)
                return default;

            float randomPoint = UnityEngine.Random.value * totalWeight;
            var lastProbableItem = default(T);
            
            foreach (var item in items)
            {
                float weight = Mathf.Max(0f, getProbability(item));
                if (weight <= 0f) continue;

                lastProbableItem = item;
                // Walks cumulative ranges. With weights 1 and 3 and a random point of 2.5, the
                // first item is skipped, leaving 1.5, which falls inside the second item's range
                // of 3.
                if (randomPoint < weight)
                    return item;

                randomPoint -= weight;
            }
            
            // Covers float rounding that leaves the point at or past the last range, by returning
            // the last item with a positive weight.
            return lastProbableItem;
        }
    }
}
