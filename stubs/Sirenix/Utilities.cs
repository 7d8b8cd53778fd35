// Stand-in for Sirenix.Utilities' LINQ-style extensions (working).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Sirenix.Utilities
{
    public static class LinqExtensions
    {
        /// <summary>
        /// Runs the action on every item now, and returns the source.
        /// </summary>
        public static IEnumerable<T> ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (T item in source)
            {
                action(item);
            }

            return source;
        }

        /// <summary>
        /// The items that are of type T, as T.
        /// </summary>
        public static IEnumerable<T> FilterCast<T>(this IEnumerable source)
        {
            foreach (object item in source)
            {
                if (item is T cast)
                {
                    yield return cast;
                }
            }
        }

        public static bool IsNullOrEmpty<T>(this IList<T> list) => list == null || list.Count == 0;
    }
}
