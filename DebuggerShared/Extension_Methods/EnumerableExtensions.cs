using System;
using System.Collections.Generic;
using System.Linq;

namespace DebuggerShared.Extension_Methods
{
    public static class EnumerableExtensions
    {
        /// <summary>The first item of each distinct key, in order.</summary>
        public static IEnumerable<T> DistinctBy<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector)
        {
            var seen = new HashSet<TKey>();
            return source.Where(item => seen.Add(keySelector(item)));
        }

        /// <summary>The groups flattened in order, with a separator between each two groups.</summary>
        public static IEnumerable<T> Join<T>(this IEnumerable<IEnumerable<T>> groups, Func<T> separator)
        {
            var first = true;
            foreach (var group in groups)
            {
                if (!first)
                {
                    yield return separator();
                }
                first = false;
                foreach (var item in group)
                {
                    yield return item;
                }
            }
        }

        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
            {
                action(item);
            }
        }

        /// <summary>Each item with its index, counted from 0.</summary>
        public static void ForEach<T>(this IEnumerable<T> items, Action<T, int> action)
        {
            var index = 0;
            foreach (var item in items)
            {
                action(item, index++);
            }
        }

        public static bool In<T>(this T item, params T[] items)
        {
            return items.Contains(item);
        }

        public static bool In<T>(this T item, IEnumerable<T> items)
        {
            return items.Contains(item);
        }

        public static IEnumerable<T> WhereNotNull<T>(this IEnumerable<T> items) where T : class
        {
            return items.Where(item => item != null);
        }

        public static IEnumerable<T> Yield<T>(this T item)
        {
            yield return item;
        }

        /// <summary>The item, then the rest.</summary>
        public static IEnumerable<T> Concat<T>(this T head, IEnumerable<T> tail)
        {
            return Enumerable.Concat(head.Yield(), tail);
        }

        /// <summary>The first item with the greatest key.</summary>
        public static T MaxBy<T, TKey>(this IEnumerable<T> items, Func<T, TKey> keySelector)
        {
            var comparer = Comparer<TKey>.Default;
            return items.Aggregate((best, item) => comparer.Compare(keySelector(item), keySelector(best)) > 0 ? item : best);
        }

        /// <summary>
        /// The index of the first item (given with its index) that matches, or -1.
        /// </summary>
        public static int FirstIndexWhere<T>(this IEnumerable<T> items, Func<T, int, bool> predicate)
        {
            var index = 0;
            foreach (var item in items)
            {
                if (predicate(item, index))
                {
                    return index;
                }
                index++;
            }
            return -1;
        }

        /// <summary>
        /// The index of the last item that matches, or -1.
        /// </summary>
        public static int LastIndexWhere<T>(this IEnumerable<T> items, Func<T, bool> predicate)
        {
            var last = -1;
            var index = 0;
            foreach (var item in items)
            {
                if (predicate(item))
                {
                    last = index;
                }
                index++;
            }
            return last;
        }

        /// <summary>
        /// Removes every item that matches; returns how many went.
        /// </summary>
        public static int RemoveWhere<T>(this IList<T> list, Func<T, bool> predicate)
        {
            var removed = 0;
            for (var i = list.Count - 1; i >= 0; i--)
            {
                if (predicate(list[i]))
                {
                    list.RemoveAt(i);
                    removed++;
                }
            }
            return removed;
        }
    }
}
