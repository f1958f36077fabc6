/*
 * Runs the given action on each item in enumeration order; an exception from the action stops the
 * rest.
 */
using System;
using System.Collections.Generic;

namespace Core.Extensions
{
    public static class EnumerableExtensions
    {
        public static void ForAll<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }
    }
}
