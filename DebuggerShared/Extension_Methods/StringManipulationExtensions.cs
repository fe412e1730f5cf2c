using System;

namespace DebuggerShared.Extension_Methods
{
    public static class StringManipulationExtensions
    {
        public static string[] SplitOnWhitespace(this string text)
        {
            return text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// The text without the postfix at its end; the text itself when it doesn't end with it.
        /// </summary>
        public static string RemovePostfix(this string text, string postfix)
        {
            return !string.IsNullOrEmpty(postfix) && text.EndsWith(postfix, StringComparison.Ordinal)
                ? text.Substring(0, text.Length - postfix.Length)
                : text;
        }
    }
}
