using System;
using System.Collections.Generic;

namespace SolvaVex.Infrastructure.Common.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// The start of every occurrence of value in text, left to right, occurrences not
        /// overlapping; caseSensitive false compares ignoring case.
        /// </summary>
        public static IEnumerable<int> IndicesOf(this string text, string value, bool caseSensitive)
        {
            var comparison = caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            var indices = new List<int>();
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(value))
            {
                return indices;
            }
            for (var index = text.IndexOf(value, comparison); index >= 0; index = text.IndexOf(value, index + value.Length, comparison))
            {
                indices.Add(index);
            }
            return indices;
        }
    }
}
