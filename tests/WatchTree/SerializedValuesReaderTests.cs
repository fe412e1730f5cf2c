/*
 * Tests SolvaVexJsonTextReader on JSON that is still being written. While the cancellation event
 * is unset, it waits at the end of the data for more; once the event is set, a truncated document
 * fails. It also reads integers too large for long.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using DebuggerShared.Helpers.JsonSerializedDebugValues;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.WatchTree
{
    /// <summary>
    /// The reader of the JSON file the debuggee writes while the debugger already reads it.
    /// </summary>
    public class SerializedValuesReaderTests
    {
        [Fact]
        public void ReadsTheValueWhileTheDebuggeeIsStillWritingIt()
        {
            var path = Path.GetTempFileName();
            // Left unset, so the reader waits for more data instead of ending at the truncation.
            using (var cancellationRequested = new ManualResetEvent(false))
            using (var writer = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
            using (var fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                Write(writer, "{\"$type\":\"Shop.Customer\",\"Name\":\"Ada\",");
                var reading = Task.Run(() => JObject.Load(new SolvaVexJsonTextReader(new StreamReader(fileStream), cancellationRequested)));

                // The read is still blocked after 300 ms because the object is not yet closed.
                Assert.False(reading.Wait(300));
                Write(writer, "\"Orders\":[1,2]}");

                Assert.True(reading.Wait(5000));
                Assert.Equal("Ada", (string)reading.Result["Name"]);
                Assert.Equal(2, ((JArray)reading.Result["Orders"]).Count);
            }
            // Deleted only after the usings have closed both handles.
            File.Delete(path);
        }

        [Fact]
        public void ATruncatedFileFailsOnceCancellationIsRequested()
        {
            // Set from the start, so the reader does not wait at the end of the input.
            using (var cancellationRequested = new ManualResetEvent(true))
            {
                var reader = new SolvaVexJsonTextReader(new StringReader("{\"Name\":\"Ada\","), cancellationRequested);

                Assert.ThrowsAny<JsonException>(() => new JsonSerializer().Deserialize<JObject>(reader));
            }
        }

        [Fact]
        public void IntegersBeyondLongAreReadAsUnsignedOrDecimal()
        {
            using (var cancellationRequested = new ManualResetEvent(true))
            {
                // The first number equals ulong.MaxValue, too large for long; the second, 10^23,
                // exceeds ulong too.
                var reader = new SolvaVexJsonTextReader(new StringReader("[18446744073709551615, 100000000000000000000000]"), cancellationRequested);

                // The first Read yields the array start, the second the first number.
                reader.Read();
                reader.Read();
                Assert.Equal(JsonToken.Integer, reader.TokenType);
                Assert.Equal(ulong.MaxValue, reader.Value);
                reader.Read();
                Assert.Equal(100000000000000000000000m, reader.Value);
            }
        }

        private static void Write(FileStream writer, string text)
        {
            // Flush pushes the bytes to the file so the reading handle can see them.
            var bytes = System.Text.Encoding.UTF8.GetBytes(text);
            writer.Write(bytes, 0, bytes.Length);
            writer.Flush();
        }
    }
}
