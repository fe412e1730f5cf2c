using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace DebuggerShared
{
    /// <summary>
    /// Reads the names and value texts the debugger shows: collection indices ("[3]") and primitive values.
    /// </summary>
    public static class DebuggerNameAndValueStringParser
    {
        private static readonly Regex CollectionIndexRegex = new Regex(@"^\[\s*\d+(\s*,\s*\d+)*\s*\]$", RegexOptions.Compiled);

        public static bool IsCollectionIndex(this string name)
        {
            return name != null && CollectionIndexRegex.IsMatch(name);
        }

        /// <summary>
        /// The index a one-dimensional index name stands for ("[3]" gives 3); null for any other name.
        /// </summary>
        public static uint? GetIndexFromIndexString(string name)
        {
            uint index;
            if (IsCollectionIndex(name) && uint.TryParse(name.Trim('[', ']').Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out index))
            {
                return index;
            }

            return null;
        }

        /// <summary>
        /// Converts a value as the debugger shows it to the given type: strings lose their quotes, chars are
        /// read from "97 'a'", hexadecimal numbers ("0x1A") are read as the type's bit pattern ("0xffffffff" is an int's -1).
        /// </summary>
        public static object ConvertTo(Type type, string value)
        {
            if (type == null || value == null)
            {
                return value;
            }

            if (type == typeof(string))
            {
                return value.Length >= 2 && value[0] == '"' && value[value.Length - 1] == '"'
                    ? value.Substring(1, value.Length - 2)
                    : value;
            }

            if (type == typeof(char))
            {
                var quote = value.IndexOf('\'');
                return quote >= 0 && quote + 1 < value.Length
                    ? value[quote + 1]
                    : Convert.ToChar(int.Parse(value, CultureInfo.InvariantCulture));
            }

            if (type == typeof(bool))
            {
                return bool.Parse(value);
            }

            if (value.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                var bits = Convert.ToUInt64(value.Substring(2), 16);
                if (type == typeof(sbyte) || type == typeof(short) || type == typeof(int) || type == typeof(long))
                {
                    var unusedBits = 64 - 8 * Marshal.SizeOf(type);
                    return Convert.ChangeType(unchecked((long)bits << unusedBits >> unusedBits), type, CultureInfo.InvariantCulture);
                }

                return Convert.ChangeType(bits, type, CultureInfo.InvariantCulture);
            }

            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
