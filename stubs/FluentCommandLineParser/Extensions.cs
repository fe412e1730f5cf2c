// A stand-in for FluentCommandLineParser's Fclp.Internals.Extensions, which isn't served: the two
// extension methods the project calls.
using System;
using System.Collections.Generic;

namespace Fclp.Internals.Extensions
{
    public static class UsefulExtension
    {
        public static void ForEach<T>(this IEnumerable<T> enumerable, Action<T> action)
        {
            foreach (var item in enumerable)
                action(item);
        }

        public static bool IsNullOrWhiteSpace(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }
    }
}
