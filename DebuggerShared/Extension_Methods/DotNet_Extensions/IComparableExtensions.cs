/*
 * Readable wrappers over CompareTo: ComesBefore is true only when the receiver sorts strictly
 * before other, and ComesAfter only when it sorts strictly after; equal values give false for
 * both.
 */
using System;

namespace DebuggerShared.Extension_Methods.DotNet_Extensions
{
    public static class IComparableExtensions
    {
        public static bool ComesBefore<T>(this IComparable<T> comparable, T other)
        {
            return comparable.CompareTo(other) < 0;
        }

        public static bool ComesAfter<T>(this IComparable<T> comparable, T other)
        {
            return comparable.CompareTo(other) > 0;
        }
    }
}
