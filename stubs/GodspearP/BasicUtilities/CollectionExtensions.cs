// Stand-in for GodspearP.BasicUtilities' collection and randomness extensions (working: random picks draw from
// UnityEngine.Random, so a seeded run picks the same every time).
using System.Collections.Generic;
using UnityEngine;

namespace GodspearP.BasicUtilities
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// A random element; default for an empty list.
        /// </summary>
        public static T GetRandom<T>(this IList<T> list) =>
            list == null || list.Count == 0 ? default : list[UnityEngine.Random.Range(0, list.Count)];

        public static T GetRandomValue<T>(this IList<T> list) => list.GetRandom();

        public static void AddOrModifyValue<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value) =>
            dictionary[key] = value;

        /// <summary>
        /// Adds the item unless the collection holds it already; returns whether it was added.
        /// </summary>
        public static bool AddIfNotExists<T>(this ICollection<T> collection, T item)
        {
            if (collection.Contains(item))
            {
                return false;
            }

            collection.Add(item);
            return true;
        }

        public static bool RemoveIfExists<T>(this ICollection<T> collection, T item) => collection.Remove(item);
    }

    public static class RandomnessExtentions
    {
        /// <summary>
        /// A random float between x (min) and y (max) of the vector.
        /// </summary>
        public static float RandomFloatInBounds(this Vector2 bounds) => UnityEngine.Random.Range(bounds.x, bounds.y);
    }
}
