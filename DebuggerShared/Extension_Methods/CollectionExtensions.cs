using System;
using System.Collections.Generic;
using System.Linq;
using DebuggerShared.Helpers;

namespace DebuggerShared.Extension_Methods
{
    public static class CollectionExtensions
    {
        public static bool IsEmpty<T>(this IEnumerable<T> items)
        {
            return !items.Any();
        }

        public static bool IsEmpty(this string text)
        {
            return string.IsNullOrEmpty(text);
        }

        public static bool None<T>(this IEnumerable<T> items, Func<T, bool> predicate)
        {
            return !items.Any(predicate);
        }

        /// <summary>
        /// Runs the enumeration to its end, for the side effects of producing its items.
        /// </summary>
        public static void Consume<T>(this IEnumerable<T> items)
        {
            using (var enumerator = items.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                }
            }
        }

        public static IEnumerable<T?> WhereNotNull<T>(this IEnumerable<T?> items) where T : struct
        {
            return items.Where(item => item.HasValue);
        }

        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }

        /// <summary>
        /// What was added to and removed from the collection to get newItems.
        /// </summary>
        public static CollectionDiff<T> Diff<T>(this IEnumerable<T> oldItems, IEnumerable<T> newItems, IEqualityComparer<T> comparer = null)
        {
            comparer = comparer ?? EqualityComparer<T>.Default;
            var oldSet = new HashSet<T>(oldItems, comparer);
            var newSet = new HashSet<T>(newItems, comparer);
            return new CollectionDiff<T>(newSet.Where(i => !oldSet.Contains(i)).ToList(), oldSet.Where(i => !newSet.Contains(i)).ToList());
        }

        /// <summary>
        /// The first item after current that matches, or default when there is none (or current isn't there).
        /// </summary>
        public static T GetSuccessor<T>(this IEnumerable<T> items, T current, Func<T, bool> predicate)
        {
            return items.SkipWhile(i => !EqualityComparer<T>.Default.Equals(i, current)).Skip(1).FirstOrDefault(predicate);
        }

        /// <summary>
        /// The last item before current that matches, or default when there is none (or current isn't there).
        /// </summary>
        public static T GetPredecessor<T>(this IEnumerable<T> items, T current, Func<T, bool> predicate)
        {
            return items.Reverse().GetSuccessor(current, predicate);
        }

        /// <summary>
        /// The root and everything reachable from it through getChildren, each once, breadth first.
        /// </summary>
        public static IEnumerable<T> Traverse<T>(this T root, Func<T, IEnumerable<T>> getChildren)
        {
            return BreadthFirstSearch.GetBreadthFirstEnumerable(root, 0, item => getChildren(item) ?? Enumerable.Empty<T>(), int.MaxValue, int.MaxValue)
                                     .Select(node => node.Node);
        }

        /// <summary>
        /// The items in consecutive groups of batchSize (the last one may be shorter).
        /// </summary>
        public static IEnumerable<IEnumerable<T>> Batch<T>(this IEnumerable<T> items, int batchSize)
        {
            var batch = new List<T>(batchSize);
            foreach (var item in items)
            {
                batch.Add(item);
                if (batch.Count == batchSize)
                {
                    yield return batch;
                    batch = new List<T>(batchSize);
                }
            }
            if (batch.Count > 0)
            {
                yield return batch;
            }
        }
    }

    public class CollectionDiff<T>
    {
        public CollectionDiff(IReadOnlyList<T> added, IReadOnlyList<T> removed)
        {
            Added = added;
            Removed = removed;
        }

        public IReadOnlyList<T> Added { get; }

        public IReadOnlyList<T> Removed { get; }
    }
}
