using System;
using System.Text;

namespace DebuggerShared.Services.License.Infra
{
    /// <summary>
    /// Base32 as RFC 4648 writes it: the letters A-Z and digits 2-7, five bits each, padded with '='
    /// to a multiple of eight characters.
    /// </summary>
    public static class Base32Encoding
    {
        private const string Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";

        public static string ToString(byte[] bytes)
        {
            var result = new StringBuilder((bytes.Length + 4) / 5 * 8);
            int buffer = 0, bitsInBuffer = 0;
            foreach (var b in bytes)
            {
                buffer = (buffer << 8) | b;
                bitsInBuffer += 8;
                while (bitsInBuffer >= 5)
                {
                    bitsInBuffer -= 5;
                    result.Append(Alphabet[(buffer >> bitsInBuffer) & 31]);
                }
            }
            if (bitsInBuffer > 0)
            {
                result.Append(Alphabet[(buffer << (5 - bitsInBuffer)) & 31]);
            }
            while (result.Length % 8 != 0)
            {
                result.Append('=');
            }
            return result.ToString();
        }

        public static byte[] ToBytes(string input)
        {
            var text = input.TrimEnd('=').ToUpperInvariant();
            var result = new byte[text.Length * 5 / 8];
            int buffer = 0, bitsInBuffer = 0, index = 0;
            foreach (var c in text)
            {
                var value = Alphabet.IndexOf(c);
                if (value < 0)
                {
                    throw new FormatException("Not a base32 character: " + c);
                }
                buffer = (buffer << 5) | value;
                bitsInBuffer += 5;
                if (bitsInBuffer >= 8)
                {
                    bitsInBuffer -= 8;
                    result[index++] = (byte)(buffer >> bitsInBuffer);
                }
            }
            return result;
        }
    }
}
