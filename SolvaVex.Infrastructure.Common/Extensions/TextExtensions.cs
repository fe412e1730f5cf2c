using System;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace SolvaVex.Infrastructure.Common.Extensions
{
    public static class TextExtensions
    {
        /// <summary>
        /// The text cut to maxLength characters, with "..." after it when it was longer.
        /// </summary>
        public static string TrimIfNeeded(this string text, int maxLength)
        {
            if (text == null || text.Length <= maxLength)
            {
                return text;
            }
            return text.Substring(0, maxLength) + "...";
        }

        public static string SurroundWithQuotes(this string text)
        {
            return "\"" + text + "\"";
        }

        public static string EscapeHtml(this string text)
        {
            return WebUtility.HtmlEncode(text);
        }

        public static string RemoveNewLines(this string text)
        {
            return text.Replace("\r", string.Empty).Replace("\n", string.Empty);
        }

        /// <summary>
        /// The last length characters of the text (all of it when it is shorter).
        /// </summary>
        public static string Right(this string text, int length)
        {
            return text.Length <= length ? text : text.Substring(text.Length - length);
        }

        /// <summary>
        /// The MD5 hash of the text's UTF-8 bytes, as lower-case hex.
        /// </summary>
        public static string CalculateMD5Hash(this string text)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text));
                var builder = new StringBuilder(hash.Length * 2);
                foreach (var b in hash)
                {
                    builder.Append(b.ToString("x2"));
                }
                return builder.ToString();
            }
        }
    }
}
