using System.IO;
using System.Text;

namespace SolvaVex.Infrastructure.Common.Extensions
{
    public static class StreamExtensions
    {
        /// <summary>
        /// Writes the text as UTF-8 at the stream's position.
        /// </summary>
        public static void WriteString(this Stream stream, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Reads the rest of the stream as UTF-8 text.
        /// </summary>
        public static string ReadString(this Stream stream)
        {
            return new StreamReader(stream, Encoding.UTF8).ReadToEnd();
        }
    }
}
