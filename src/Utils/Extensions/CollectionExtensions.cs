/*
 * Collection helpers for null-or-empty checks, adding only absent items, and picking random
 * indices or items with Unity's generator.
 */
using System;
using System.Collections.Generic;

namespace Bralezo.Scripts.Utils.Extensions
{
    public static class CollectionExtensions
    {
        public static bool IsNullOrEmpty<T>(this IReadOnlyCollection<T> collection) => 
            collection == null || collection.Count == 0;

        public static bool IsNotNullOrEmpty<T>(this IReadOnlyCollection<T> collection) => 
            collection != null && collection.Count > 0;

        public static bool AddUnique<T>(this ICollection<T> collection, T item)
        {
            // A duplicate is rejected with false. Contains runs first, so on a List each add scans
            // all items.
            if (collection.Contains(item))
                return false;
            
            collection.Add(item);

            return true;
        }
        
        public static int GetRandomIndex<T>(this IList<T> list) => 
            UnityEngine.Random.Range(0, list.Count);
     
        public static T GetRandomItem<T>(this IList<T> list)
        {
            int randomIndex = UnityEngine.Random.Range(0, list.Count);
            // Unity's integer Range excludes its max, so an empty list gives 0, which equals
            // Count, and default is returned.
            if (randomIndex >= list.Count)
                return default;

            return list[randomIndex];
        }
    }
}
