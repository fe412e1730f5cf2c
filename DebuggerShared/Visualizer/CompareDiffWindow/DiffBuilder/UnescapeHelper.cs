/*
 * Turns the backslash escapes in a string into the characters they stand for and copies every
 * other character as it is. The public Unescape overloads walk the chosen range, and each
 * backslash is handed to the private helper, which reads the next character and appends its
 * meaning. If an escape cannot be read, the whole call returns null rather than a partial string.
 * For example, with the six characters "a\nb" (the quotes included), the result is a, a real
 * newline and b.
 */
using System.Text;

namespace DebuggerShared.Visualizer.CompareDiffWindow.DiffBuilder
{
    public static class UnescapeHelper
    {
        private static bool CanBeEscaped(char c)
        {
            switch (c)
            {
                case '\"':
                case '\'':
                case '/':
                case '\\':
                case 'n':
                case 'r':
                case 't':
                case ',':
                case '=':
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Drops the first and last character of the string, such as surrounding quotes. A string
        /// of length 0 or 1 gives an end of -1 or 0, so the loop never runs and the result is an
        /// empty string.
        /// </summary>
        public static string Unescape(string str)
        {
            return Unescape(str, 1, str.Length - 1);
        }

        /// <summary>
        /// Reads from start up to, but not including, end. The index i is advanced both here and,
        /// by ref, inside the helper, so a two-character escape is used up in one pass.
        /// </summary>
        public static string Unescape(string str, int start, int end)
        {
            StringBuilder sb = new StringBuilder();
            int i = start;

            while (i < end)
            {
                char c = str[i++];

                if (c == '\\')
                {
                    // Here c is the backslash, which CanBeEscaped accepts, so the result depends
                    // on the helper alone. A false from the helper discards everything built so
                    // far.
                    if (CanBeEscaped(c) && !Unescape(sb, str, ref i))
                    {
                        return null;
                    }
                }
                else
                {
                    sb.Append(c);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Consumes the character after a backslash and appends its meaning. It returns false when
        /// the backslash is the last character of the whole string, or when the next character is
        /// not listed below.
        /// </summary>
        private static bool Unescape(StringBuilder sb, string str, ref int i)
        {
            if (i == str.Length)
                return false;

            var c = str[i++];

            switch (c)
            {
                // These characters stand for themselves, so for example a backslash followed by a
                // comma yields a plain comma.
                case '"':
                case '\'':
                case '/':
                case '\\':
                case ',':
                case '=':
                    sb.Append(c);
                    return true;
                case 't':
                    sb.Append("\t");
                    return true;
                case 'n':
                    sb.Append("\n");
                    return true;
                case 'r':
                    sb.Append("\r");
                    return true;
                default:
                    return false;
            }
        }
    }
}
