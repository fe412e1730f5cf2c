/*
 * Turns a base64 string back into text by decoding it to bytes, gunzipping them and reading the
 * result as UTF-8; the three nested streams are disposed in reverse order once the read ends.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace DebuggerShared.Helpers.License
{
    public static class Compression
    {
        /// <summary>
        /// The UTF-8 text held gzip-compressed in the base64 string.
        /// </summary>
        public static string DecompressStringFromBase64(string base64)
        {
            // Input that is not valid base64 throws here, before any stream is opened.
            using (var input = new MemoryStream(Convert.FromBase64String(base64)))
            using (var gzip = new GZipStream(input, CompressionMode.Decompress))
            using (var reader = new StreamReader(gzip, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
