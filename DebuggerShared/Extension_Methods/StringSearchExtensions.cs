/*
 * Substring search, ordinal, case-sensitive or ignoring case as the flag chooses.
 */
using System;

namespace SolvaVex.Infrastructure.Common.Extensions
{
    public static class StringSearchExtensions
    {
        public static bool Contains(this string text, string value, bool caseSensitive)
        {
            return text.IndexOf(value, caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
