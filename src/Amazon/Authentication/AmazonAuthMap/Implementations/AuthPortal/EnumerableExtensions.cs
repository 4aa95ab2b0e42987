/*
 * Adds a ForEach extension that runs an action on each item of a sequence in order, failing before
 * any item is visited if the sequence or action is null.
 */
using System;
using System.Collections.Generic;

namespace Sonic.Amazon.Authentication.AmazonAuthMap.Implementations.AuthPortal
{
    internal static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            if (items == null)
            {
                throw new ArgumentNullException("Cannot iterate over null items");
            }
            if (action == null)
            {
                throw new ArgumentNullException("Cannot invoke a null action");
            }
            foreach (var item in items)
            {
                action(item);
            }
        }
    }
}
