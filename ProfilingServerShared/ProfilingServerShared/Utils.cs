/*
 * Turns a string into a double-quoted C#-style literal by escaping it one character at a time.
 */
using System.Text;

namespace ProfilingServerShared
{
    public class Utils
    {
        public static string ToLiteral(string s)
        {
            var literal = new StringBuilder();

            literal.Append('\"');
            foreach (var c in s)
                literal.Append(ToLiteral(c));
            literal.Append('\"');

            return literal.ToString();
        }

        private static string ToLiteral(char c)
        {
            switch (c)
            {
                case '\n': return "\\n";
                case '\r': return "\\r";
                case '\t': return "\\t";
                case '\'': return "\\'";
                case '\"': return "\\\"";
                case '\\': return @"\\";
                // Only newline, carriage return, tab, both quote kinds and backslash are escaped,
                // so a"b becomes "a\"b"; other control characters pass through unchanged.
                default:
                    return c.ToString();
            }
        }
    }
}
