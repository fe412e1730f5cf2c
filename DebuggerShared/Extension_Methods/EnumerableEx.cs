using System;
using System.Collections.Generic;

namespace DebuggerShared.Extension_Methods
{
    public static class EnumerableEx
    {
        /// <summary>
        /// The chain start, next(start), next(next(start))... up to the first null.
        /// </summary>
        public static IEnumerable<T> Generate<T>(this T start, Func<T, T> next) where T : class
        {
            for (var item = start; item != null; item = next(item))
            {
                yield return item;
            }
        }
    }
}
