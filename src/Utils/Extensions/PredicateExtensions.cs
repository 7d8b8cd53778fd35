/*
 * Combines two predicates; the second runs only when the first returns true.
 */
using System;

namespace Bralezo.Scripts.Utils.Extensions
{
    public static class PredicateExtensions
    {
        public static Predicate<T> And<T>(this Predicate<T> predicate, Predicate<T> other)
        {
            return t => predicate(t) && other(t);
        }
    }
}
