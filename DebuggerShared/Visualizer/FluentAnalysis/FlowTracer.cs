/*
 * Turns the trace text returned by the rewritten expression into one TraceInfo per operation
 * index. The text has its surrounding quotes removed and is split on ';' into operations, then
 * each operation on '|' into fields. Fields 0 to 2 are the index, the item count and the exception
 * flag. Fields 3 to 5 are the exception details. Any later fields are the source items' Base64
 * texts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GALTEZA;

namespace DebuggerShared.Visualizer.FluentAnalysis
{
    /// <summary>
    /// Reads what the expression of <see cref="FlowTracerSyntaxRewriter"/> gives back: per operation
    /// "index|count|hasException|exceptionType|exceptionFullName|message", operations separated by ';', texts in
    /// Base64; the source operation may carry its items' texts after that.
    /// </summary>
    public static class FlowTracer
    {
        public static Dictionary<int, TraceInfo> ParseIndexes(string trace)
        {
            var traceInfos = new Dictionary<int, TraceInfo>();

            // Empty entries are dropped, so a trailing ';' adds nothing and an empty trace gives
            // an empty dictionary.
            foreach (var operation in trace.Trim('"').Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var fields = operation.Split('|');
                // In "0|2|0||||x|y", Skip(6) passes over the six fixed fields and keeps x and y as
                // two item texts.
                var originalItems = fields.Skip(6).ToList();
                var traceInfo = new TraceInfo(int.Parse(fields[0]), originalItems.Count > 0)
                {
                    NumberOfItems = int.Parse(fields[1]),
                    HasException = fields[2] == "1",
                };

                // Fields 3 to 5 are read only when the flag is "1"; operations without an
                // exception leave them empty.
                if (traceInfo.HasException)
                {
                    traceInfo.ExceptionType = fields[3];
                    traceInfo.ExceptionFullName = fields[4];
                    traceInfo.ExceptionMessage = Decode(fields[5]);
                }

                // The item texts are added only when the TraceInfo created OriginalValues.
                traceInfo.OriginalValues?.AddRange(originalItems.Select(Decode));
                // Assigning through the indexer means a repeated index overwrites the earlier
                // entry instead of throwing.
                traceInfos[traceInfo.OperationIndex] = traceInfo;
            }

            return traceInfos;
        }

        /// <summary>
        /// Malformed Base64 makes Convert.FromBase64String throw a FormatException, which
        /// propagates out of ParseIndexes.
        /// </summary>
        static string Decode(string base64) => Encoding.UTF8.GetString(Convert.FromBase64String(base64));
    }
}
