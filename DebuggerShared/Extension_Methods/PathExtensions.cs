/*
 * Joins several path parts by folding Path.Combine over them, and compares two paths as strings,
 * ignoring case.
 */
using System;
using System.Linq;
using System.IO;

namespace DebuggerShared.Extension_Methods
{
    /// <summary>
    /// Helper class to handle paths.
    /// </summary>
    public static class PathExtensions
    {
        /// <summary>
        /// Combine a sub-path that contains several parts.
        /// </summary>
        public static string Combine(params string[] parts)
        {
            // An empty array throws; a single part is returned unchanged.
            if (!parts.Any())
            {
                throw new ArgumentException("'parts' count must be bigger than 0");
            }

            string result = parts[0];
            for (int i = 1; i < parts.Length; i++)
            {
                // Path.Combine starts over at any rooted part, so Combine("a", "C:\\b", "c")
                // yields "C:\\b\\c".
                result = Path.Combine(result, parts[i]);
            }
            return result;
        }

        public static bool IsSameFileName(this string pathA, string pathB)
        {
            // Compares the whole strings, not only the file names, and does not normalize
            // separators, so "a\\b" and "a/b" differ.
            return String.Equals(pathB, pathA, StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
